/*
 * Dispatches messages addressed by subscriber Guid onto a bounded number of worker threads.
 * RegisterMessageFor asks the subscriber to stamp the message, puts it on one shared
 * ConcurrentQueue, and starts a worker if a thread slot is free. Each worker, running
 * ThreadFuncRelease, dequeues until the queue is empty and hands every message to its subscriber's
 * PerformMessage. In single-subscriber mode, CSubscriberSingle runs one subscriber's messages one
 * at a time in index order, parking early or concurrent arrivals in a sorted list. In multi mode,
 * messages run on whichever worker dequeues them. m_tRunningCount counts started workers; callers
 * reserve a slot by incrementing it and compare the result with the limit.
 */
using lanvaria.LogServer;
using lanvaria.Objects;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using static lanvaria.Objects.Utils;

namespace lanvaria.Service
{
    public class ThreadedSubscribedQueue
    {
        /// <summary>
        /// CSubscriberSingle orders a subscriber's messages by index. CSubscriberMulti runs them as
        /// they arrive. The queue's mode picks which one Subscribe creates.
        /// </summary>
        public interface ISubscriber
        {
            void UpdateInvoker(MethodInvokerObject invoker);
            COrientedMessage BuildMessage(object message);
            bool CheckPutDelayed(COrientedMessage message);
            void PerformMessage(COrientedMessage message);
        }
        /// <summary>
        /// Index is the per-subscriber sequence number from BuildMessage. It starts at 1 for
        /// CSubscriberSingle and is always 0 for CSubscriberMulti. ClearQueue may replace Message
        /// after the message is queued.
        /// </summary>
        public class COrientedMessage
        {
            public Guid SubscriberId;
            public object Message;
            public int Index;

            public COrientedMessage(Guid subscriber, object message, int index)
            {
                SubscriberId = subscriber;
                Message = message;
                Index = index;
            }
        }
        /// <summary>
        /// A worker sets m_ThreadInside under m_LockObjS while it runs this subscriber's messages.
        /// Messages that are out of order, or that arrive while another worker is inside, go into
        /// m_DelayedMessages sorted by Index. The worker inside drains them before leaving.
        /// </summary>
        public class CSubscriberSingle : ISubscriber, IDisposable
        {
            public Guid Id;
            private MethodInvokerObject m_Invoker;
            /// <summary>
            /// Last index handed out by BuildMessage.
            /// </summary>
            public int m_LastRegisteredMessageIndex;
            /// <summary>
            /// Last index passed to Invoke. Only a message whose Index is exactly this plus one may
            /// run next.
            /// </summary>
            public int m_LastHandledMessageIndex;
            // невыполненные заявки на выполнение
            private ArrayList m_DelayedMessages;
            private volatile bool m_ThreadInside;

            // sync obj
            private object m_LockObjS = new object();

            public CSubscriberSingle(Guid id, MethodInvokerObject invoker)
            {
                Id = id;
                m_Invoker = invoker;

                // Both counters start at 0, so the first BuildMessage returns index 1, which
                // PerformMessage accepts as 0 + 1.
                Interlocked.Exchange(ref m_LastRegisteredMessageIndex, 0);
                Interlocked.Exchange(ref m_LastHandledMessageIndex, 0);

                m_DelayedMessages = new ArrayList();
            }

            public void UpdateInvoker(MethodInvokerObject invoker)
            {
                m_Invoker = invoker;
            }

            public COrientedMessage BuildMessage(object message)
            {
                // Interlocked.Increment gives unique, rising indexes even when threads register
                // concurrently. RegisterMessageFor enqueues after this call returns, so two
                // registrations can reach the shared queue in reverse index order; the delayed
                // list restores the order.
                return new COrientedMessage(Id, message, Interlocked.Increment(ref m_LastRegisteredMessageIndex));
            }

            /// <summary>
            /// Returns false when no worker is inside. Otherwise it parks the message for the
            /// worker already inside to run.
            /// </summary>
            public bool CheckPutDelayed(COrientedMessage message)
            {                
                lock (m_LockObjS)
                {
                    if (!m_ThreadInside)
                    {
                        return false;
                    }

                    PutInDelayed(message);

                    return true;
                }
            }

            /// <summary>
            /// Example: last handled is 3 and message 5 arrives, so 3 + 1 != 5 and it is parked.
            /// Message 4 then arrives with no worker inside, so 4 runs. The loop finds 5 at the
            /// head, sees 4 + 1 == 5, removes it and runs it. The list is then empty and the flag
            /// is cleared.
            /// </summary>
            public void PerformMessage(COrientedMessage message)
            {
                lock (m_LockObjS)
                {
                    // Interlocked.Add with 0 is an atomic read of the counter.
                    if (m_ThreadInside || Interlocked.Add(ref m_LastHandledMessageIndex, 0) + 1 != message.Index)
                    {
                        // добавляем сообщения в список невыполненных заявок
                        PutInDelayed(message);
                        return;
                    }

                    // Setting the flag inside the lock lets only one worker per subscriber pass
                    // this point at a time.
                    m_ThreadInside = true;
                }

                // The handler runs outside the lock, so other workers can park messages meanwhile.
                Invoke(message);

                while (true)
                {
                    COrientedMessage delayedMessage = null;

                    // The empty check and the flag reset share the lock with PutInDelayed. A
                    // message parked while the flag is true is therefore seen here before this
                    // worker stops.
                    lock (m_LockObjS)
                    {
                        // выполняем сообщения из списка заявок пока не исчерпаем список
                        if (m_DelayedMessages.Count == 0)
                        {
                            m_ThreadInside = false;
                            break;
                        }

                        delayedMessage = m_DelayedMessages[0] as COrientedMessage;

                        // Sorted insertion keeps the smallest index at the head. If it is not the
                        // next one, a gap remains. The worker stops, and the worker that later
                        // receives the missing index drains the rest.
                        if (Interlocked.Add(ref m_LastHandledMessageIndex, 0) + 1 == delayedMessage.Index)
                        {
                            m_DelayedMessages.RemoveAt(0);
                        }
                        else
                        {
                            m_ThreadInside = false;
                            break;
                        }
                    }

                    Invoke(delayedMessage);
                }
            }

            /// <summary>
            /// Workers change the delayed list only while holding this lock, so outside readers of
            /// GetDelayedQueue should hold it too.
            /// </summary>
            public object GetLockObject()
            {
                return m_LockObjS;
            }

            public ArrayList GetDelayedQueue()
            {
                return m_DelayedMessages;
            }

            public int GetDelayedQueueCount()
            {
                // Read without the lock, so the count may be stale.
                return m_DelayedMessages.Count;
            }

            /// <summary>
            /// The index is recorded before the handler runs, so a handler that throws still
            /// advances the sequence. The exception is logged and swallowed. A cleared message
            /// consumes its index without invoking the subscriber. ThreadAbortException is reset so
            /// the worker keeps running.
            /// </summary>
            private void Invoke(COrientedMessage message)
            {
                try
                {
                    Interlocked.Exchange(ref m_LastHandledMessageIndex, message.Index);
                    if (!object.ReferenceEquals(message.Message, m_ClearedMessage))
                    {
                        m_Invoker.Invoke(message.Message);
                    }
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (System.Exception ex)
                {
                    Log.Write(ex.ToString());
                }
            }

            /// <summary>
            /// Inserts in ascending Index order and returns the position used. Example: with
            /// indexes [2,5,9,12], inserting 7 skips the head and tail checks. The search goes
            /// left=0/right=3, then m=1 (5) gives left=1, then m=2 (9) gives right=2, then m=1
            /// equals left, so 7 goes in at 2, giving [2,5,7,9,12].
            /// </summary>
            private int PutInDelayed(COrientedMessage message)
            {
                int count = m_DelayedMessages.Count;

                if (count == 0)
                {
                    m_DelayedMessages.Add(message);
                    return 0;
                }

                COrientedMessage first = m_DelayedMessages[0] as COrientedMessage;

                if (message.Index < first.Index)
                {
                    m_DelayedMessages.Insert(0, message);
                    return 0;
                }

                if (message.Index == first.Index)
                {
                    m_DelayedMessages.Insert(1, message);
                    return 1;
                }

                COrientedMessage last = m_DelayedMessages[count - 1] as COrientedMessage;

                if (message.Index >= last.Index)
                {
                    m_DelayedMessages.Add(message);
                    return count;
                }

                int left = 0;
                int right = count - 1;

                for (;;)
                {
                    int m = (left + right) / 2;

                    // Once left and right are adjacent, the message lies strictly between them, so
                    // it goes in at right.
                    if (m == left)
                    {
                        m_DelayedMessages.Insert(right, message);
                        return right;
                    }

                    COrientedMessage msg_m = m_DelayedMessages[m] as COrientedMessage;

                    if (message.Index == msg_m.Index)
                    {
                        m_DelayedMessages.Insert(m, message);
                        return m;
                    }

                    if (message.Index > msg_m.Index)
                    {
                        left = m;
                    }
                    else
                    {
                        right = m;
                    }
                }
            }

            /// <summary>
            /// Disposes the payloads of messages still parked for this subscriber. The list itself
            /// is left as it is.
            /// </summary>
            public void Dispose()
            {

                if (m_DelayedMessages != null)
                {
                    for (int i = 0; i < m_DelayedMessages.Count; i++)
                    {
                        COrientedMessage message = m_DelayedMessages[i] as COrientedMessage;

                        if (message.Message is IDisposable)
                        {
                            (message.Message as IDisposable).Dispose();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// No ordering and no delayed list. PerformMessage runs on the dequeuing worker, so several
        /// workers can run the same subscriber's messages concurrently. Handler exceptions are
        /// logged and swallowed.
        /// </summary>
        public class CSubscriberMulti : ISubscriber
        {
            public Guid Id;
            private MethodInvokerObject m_Invoker;

            public CSubscriberMulti(Guid id, MethodInvokerObject invoker)
            {
                Id = id;
                m_Invoker = invoker;
            }

            public void UpdateInvoker(MethodInvokerObject invoker)
            {
                m_Invoker = invoker;
            }

            /// <summary>
            /// Index is never compared in this mode, so every message gets 0.
            /// </summary>
            public COrientedMessage BuildMessage(object message)
            {
                return new COrientedMessage(Id, message, 0);
            }

            public bool CheckPutDelayed(COrientedMessage message)
            {
                return false;
            }

            public void PerformMessage(COrientedMessage message)
            {
                try
                {
                    m_Invoker.Invoke(message.Message);
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (System.Exception ex)
                {
                    Log.Write(ex.ToString());
                }
            }

            private void Invoke(COrientedMessage message)
            {
                try
                {
                    m_Invoker.Invoke(message.Message);
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (System.Exception ex)
                {
                    Log.Write(ex.ToString());
                }
            }
        }

        private const bool m_IsUsingCache = true;

        // мониторинг
        private string m_ModuleLogPoint = "";
        private string m_Name = "";
        private bool m_DoLogThreads;
        private ThreadStart invokerRelease;
        /// <summary>
        /// Delegate handed to every started worker; the constructor sets it to ThreadFuncRelease.
        /// </summary>
        private ThreadStart invokerThreadStart;

        // очередь сообщений
        private ConcurrentQueue<COrientedMessage> m_MessageQueue1a = new ConcurrentQueue<COrientedMessage>();

        // блокировка доступа к содержимому очереди сообщений
        private object m_LockObj = new object();

        // максимальное кол-во потоков
        private int m_CurrentMaxThreadCount = 2;

        /// <summary>
        /// Set only by the constructor and SetMaxThreadCount. IncrementMaxThreadCount and
        /// DecrementMaxThreadCount change only m_CurrentMaxThreadCount.
        /// </summary>
        private int m_BasicMaxThreadCount = 2;

        // кол-во запущенных потоков
        private int m_tRunningCount;

        // признак выставлен ли сигнал на останов нити
        private volatile bool m_tAbort;

        // сообщения одного подписчика обрабатываются последовательно (true) или параллельно
        private volatile bool m_SingleSubscriberThread = true;

        // список подписчиков событий
        private Hashtable m_Subscribers = new Hashtable();

        // приоритет работающих нитей
        private ThreadPriority m_tPriority = ThreadPriority.Normal;

        // признак: фоновые нити или нет
        private bool m_tIsBackground = true;

        // признак - учитывать работающие нити (для вывода их стека) или нет
        private bool m_UseLogCaching;

        // список используемых нитей
        private Hashtable m_CurrentUsedThreads;

        /// <summary>
        /// When true, public calls wrap their work in Utils.UpdateThreadPriority_Basic and restore
        /// the priority in a finally block.
        /// </summary>
        private volatile bool m_UseBasicLockPriority;
        private ThreadPriority m_BasicLockPriority = ThreadPriority.Normal;
        // Payload given to queued messages emptied by ClearQueue in single-subscriber mode, so
        // their indexes are still consumed in order without invoking the subscriber.
        private static readonly object m_ClearedMessage = new object();
        /// <summary>
        /// maxthreadcount is the number of workers allowed at once. singlesubscriberthread fixes,
        /// for the queue's lifetime, which subscriber class Subscribe creates.
        /// </summary>
        public ThreadedSubscribedQueue(int maxthreadcount, bool singlesubscriberthread)
        {
            m_CurrentMaxThreadCount = maxthreadcount;
            m_BasicMaxThreadCount = maxthreadcount;
            m_SingleSubscriberThread = singlesubscriberthread;

            invokerRelease = new ThreadStart(ThreadFuncRelease);
            invokerThreadStart = invokerRelease;
        }

        public string ModuleLogPoint
        {
            get { return m_ModuleLogPoint; }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public bool DoLogThreads
        {
            get { return m_DoLogThreads; }
        }

        public void SetLogInfo(string modulelogpoint, string name, bool dolog)
        {
            m_ModuleLogPoint = modulelogpoint;
            m_Name = name;
            m_DoLogThreads = dolog;
        }

        /// <summary>
        /// The thread table is created the first time logging is enabled and kept when it is turned
        /// off. Each worker reads the flag once at start, so it removes exactly the entry it added.
        /// </summary>
        public bool UseLogCaching
        {
            get { return m_UseLogCaching; }
            set
            {
                m_UseLogCaching = value;

                if (value && m_CurrentUsedThreads == null)
                {
                    m_CurrentUsedThreads = new Hashtable();
                }
            }
        }

        public ThreadPriority tPriority
        {
            get { return m_tPriority; }
            set { m_tPriority = value; }
        }

        public bool tIsBackground
        {
            get { return m_tIsBackground; }
            set { m_tIsBackground = value; }
        }

        public bool UseBasicLockPriority
        {
            get
            {
                return m_UseBasicLockPriority;
            }
        }

        public ThreadPriority BasicLockPriority
        {
            get
            {
                return m_BasicLockPriority;
            }
        }

        public void SetupBasicLockPriority(ThreadPriority basic)
        {
            m_UseBasicLockPriority = true;
            m_BasicLockPriority = basic;
        }

        /// <summary>
        /// The returned value is only meaningful to RestoreThreadPriority, which ignores it when
        /// basic priority is off.
        /// </summary>
        private ThreadPriority UpdateThreadPriority()
        {
            if (m_UseBasicLockPriority)
            {
                return Utils.UpdateThreadPriority_Basic(m_BasicLockPriority);
            }

            return ThreadPriority.Normal;
        }

        private void RestoreThreadPriority(ThreadPriority tp)
        {
            if (m_UseBasicLockPriority)
            {
                Utils.RestoreThreadPriority_Basic(tp, m_BasicLockPriority);
            }
        }

        public int CurrentQueueLength
        {
            get { return m_MessageQueue1a.Count; }
        }

        /// <summary>
        /// In single mode, queued messages cannot be dropped because their indexes are already
        /// issued. A gap would leave the subscriber's later messages parked for good, so the
        /// payloads are swapped for m_ClearedMessage instead. In multi mode the queue is simply
        /// drained. Payloads are not disposed, and messages already in a subscriber's delayed list
        /// are untouched. RegisterMessageFor does not take m_LockObj, so messages registered while
        /// this runs may be left as they are.
        /// </summary>
        public void ClearQueue()
        {
            ThreadPriority tp = UpdateThreadPriority();
            
            try
            {
                lock (m_LockObj)
                {
                    COrientedMessage cm = null;

                    if (m_SingleSubscriberThread)
                    {
                        // Enumerating a ConcurrentQueue walks a snapshot, so concurrent enqueues
                        // and dequeues do not break the loop.
                        foreach (COrientedMessage queued in m_MessageQueue1a)
                        {
                            queued.Message = m_ClearedMessage;
                        }
                    }
                    else
                    {
                        while(m_MessageQueue1a.TryDequeue(out cm)) { }
                    }
                }
            }
            finally
            {
                RestoreThreadPriority(tp);
            }
        }

        public int CurrentSubscriberCount
        {
            get { return m_Subscribers.Count; }
        }

        public int CurrentThreadCount
        {
            get { return Interlocked.Add(ref m_tRunningCount, 0); }
        }

        /// <summary>
        /// Raises the limit by one and, if the new slot is free and messages wait, starts one more
        /// worker. Example: with limit 2 and running 2, max becomes 3 and x becomes 3. Since 3
        /// &lt;= 3 and the queue is not empty, a worker starts. Otherwise the reserved slot is
        /// released. Returns the new limit.
        /// </summary>
        public int IncrementMaxThreadCount()
        {
            ThreadPriority tp = UpdateThreadPriority();

            try
            {
                lock (m_LockObj)
                {
                    int max = Interlocked.Increment(ref m_CurrentMaxThreadCount);

                    int x = Interlocked.Increment(ref m_tRunningCount);

                    if (x <= max && m_MessageQueue1a.Count > 0)
                    {
                        StartThread();
                    }
                    else
                    {
                        Interlocked.Decrement(ref m_tRunningCount);
                    }

                    return max;
                }
            }
            finally
            {
                RestoreThreadPriority(tp);
            }
        }

        /// <summary>
        /// Lowers the limit but never below 1. Example: from 1, x becomes 0, so it is incremented
        /// back and 1 is returned. Running workers are not stopped; the lower limit only affects
        /// later starts.
        /// </summary>
        public int DecrementMaxThreadCount()
        {
            ThreadPriority tp = UpdateThreadPriority();

            try
            {
                int x = Interlocked.Decrement(ref m_CurrentMaxThreadCount);

                return x > 0 ? x : Interlocked.Increment(ref m_CurrentMaxThreadCount);
            }
            finally
            {
                RestoreThreadPriority(tp);
            }
        }

        /// <summary>
        /// Sets both the current and basic limits. At most one worker is started here even when
        /// more slots are free. Example: x=4, running 1, queue 10 gives needm 3, g 2, and 1 &lt; 4,
        /// so one worker starts. Further workers start on later registrations or
        /// IncrementMaxThreadCount.
        /// </summary>
        public void SetMaxThreadCount(int x)
        {
            ThreadPriority tp = UpdateThreadPriority();

            try
            {
                lock (m_LockObj)
                {
                    int old = Interlocked.Exchange(ref m_CurrentMaxThreadCount, x);

                    Interlocked.Exchange(ref m_BasicMaxThreadCount, x);

                    // The limit may drop only when old > x; an equal value falls through.
                    if (old > x)
                    {
                        // не можем уменьшить количество потоков на лету,
                        // работа во всех отстрелявших экземплярах нитях
                        // должна быть завершена
                        return;
                    }

                    int queueCount = m_MessageQueue1a.Count;

                    if (queueCount <= 0)
                    {
                        // запустить задачи сейчас нет необходимости - очередь сообщений пуста
                        return;
                    }

                    int needm = x - Interlocked.Add(ref m_tRunningCount, 0);

                    if (needm <= 0)
                    {
                        // не планируем запускать задачи - текущее кол-во работающих потоков
                        // не меньше кол-ва разрешенных параллельных задач (x)
                        return;
                    }

                    // The slot is reserved before the check, as in RegisterMessageFor, and
                    // released when the check fails.
                    int g = Interlocked.Increment(ref m_tRunningCount);

                    if ((g - 1) < x && queueCount > 0)
                    {
                        StartThread();
                    }
                    else
                    {
                        Interlocked.Decrement(ref m_tRunningCount);
                    }
                }
            }
            finally
            {
                RestoreThreadPriority(tp);
            }
        }

        public int GetCurrentMaxThreadCount()
        {
            return Interlocked.Add(ref m_CurrentMaxThreadCount, 0);
        }

        public int GetBasicMaxThreadCount()
        {
            return Interlocked.Add(ref m_BasicMaxThreadCount, 0);
        }

        /// <summary>
        /// If the id is already subscribed, only its invoker is replaced. Its indexes and parked
        /// messages are kept, and the freshly built cs is discarded.
        /// </summary>
        public void Subscribe(Guid id, MethodInvokerObject invoker)
        {
            ISubscriber cs = null;

            if (m_SingleSubscriberThread)
            {
                cs = new CSubscriberSingle(id, invoker);
            }
            else
            {
                cs = new CSubscriberMulti(id, invoker);
            }

            lock (m_Subscribers.SyncRoot)
            {
                ISubscriber findsubscriber = m_Subscribers[id] as ISubscriber;

                if (findsubscriber != null)
                {
                    findsubscriber.UpdateInvoker(invoker);
                }
                else
                {
                    // вставка нового обработчика событий
                    m_Subscribers[id] = cs;
                }
            }
        }

        /// <summary>
        /// Dispose runs outside the table lock. Messages for this id still in the shared queue are
        /// disposed by the worker that dequeues them, because the lookup then fails.
        /// </summary>
        public void Unsubscribe(Guid id)
        {
            ISubscriber is1 = null;

            lock (m_Subscribers.SyncRoot)
            {
                is1 = m_Subscribers[id] as ISubscriber;

                m_Subscribers.Remove(id);
            }

            if (is1 != null && is1 is IDisposable)
            {
                (is1 as IDisposable).Dispose();
            }
        }

        /// <summary>
        /// Unlike Unsubscribe, subscribers removed here are not disposed.
        /// </summary>
        public void UnsubscribeAll()
        {
            lock (m_Subscribers.SyncRoot)
            {
                m_Subscribers.Clear();
            }
        }

        /// <summary>
        /// Returns false after Dispose or for an unknown id. Otherwise it reserves a slot and
        /// starts a worker if the result is within the limit. Example: limit 2 and running 2 give
        /// v=3 &gt; 2, so the reservation is undone and a running worker will take the message.
        /// </summary>
        public bool RegisterMessageFor(Guid subscriberid, object message)
        {
            ThreadPriority tp = UpdateThreadPriority();

            try
            {
                if (m_tAbort)
                {
                    return false;
                }

                ISubscriber subscriber = m_Subscribers[subscriberid] as ISubscriber;

                if (subscriber == null)
                {
                    return false;
                }

                COrientedMessage oriented = subscriber.BuildMessage(message);

                m_MessageQueue1a.Enqueue(oriented);

                int v = Interlocked.Increment(ref m_tRunningCount);
                int max = Interlocked.Add(ref m_CurrentMaxThreadCount, 0);

                if (v <= max)
                {
                    StartThread();
                }
                else
                {
                    Interlocked.Decrement(ref m_tRunningCount);
                }

                return true;
            }
            finally
            {
                RestoreThreadPriority(tp);
            }
        }

        /// <summary>
        /// Sets a flag only. Each worker sees it on its next loop pass and empties the queue
        /// without invoking or disposing payloads. Later registrations return false.
        /// </summary>
        public void Dispose()
        {
            m_tAbort = true;
        }

        /// <summary>
        /// Returns null for an unknown id or when subscribers are CSubscriberMulti. The
        /// delayed-queue getters below behave alike, the count returning -1.
        /// </summary>
        public object GetSubscriberQueueLock(Guid subscriberid)
        {
            CSubscriberSingle sub = m_Subscribers[subscriberid] as CSubscriberSingle;

            return sub == null ? null : sub.GetLockObject();
        }

        public ArrayList GetSubscriberDelayedQueue(Guid subscriberid)
        {
            CSubscriberSingle sub = m_Subscribers[subscriberid] as CSubscriberSingle;

            return sub == null ? null : sub.GetDelayedQueue();
        }

        public int GetSubscriberDelayedQueueCount(Guid subscriberid)
        {
            CSubscriberSingle sub = m_Subscribers[subscriberid] as CSubscriberSingle;

            return sub == null ? -1 : sub.GetDelayedQueueCount();
        }

        /// <summary>
        /// Returns an empty string when log caching was never enabled. Only workers whose entry is
        /// at least 1000 ms old are listed. The entry is stamped once when the worker starts, so
        /// duration is the worker's age, not the age of its current message. The uint subtraction
        /// survives TickCount wraparound: a start of 4294967000 and now 500 give 796.
        /// </summary>
        public string GetRunningThreadStack()
        {
            if (m_CurrentUsedThreads == null)
            {
                return "";
            }

            DictionaryEntry[] de = null;

            lock (m_CurrentUsedThreads.SyncRoot)
            {
                de = new DictionaryEntry[m_CurrentUsedThreads.Count];
                m_CurrentUsedThreads.CopyTo(de, 0);

                uint tickNow = (uint)Environment.TickCount;

                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                sb.AppendLine("Queue thread's stack");
                sb.AppendLine(String.Format("Totally {0} threads. NowTick={1}", de.Length, tickNow));

                for (int i = 0; i < de.Length; i++)
                {
                    object[] info = de[i].Value as object[];

                    Thread t = (Thread)info[0];
                    uint th = (uint)info[1];
                    uint tww = tickNow - th;

                    if (tww < 1000)
                    {
                        continue;
                    }

                    sb.AppendLine("-----------------");
                    sb.Append(String.Format("\tManagedThreadId={0}; duration={1}ms", t.ManagedThreadId, tww));

                    string st = ResourceCounter.GetThreadStackTrace(t);
                    sb.AppendLine(st);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Priority, name and log settings are copied from the current fields at each start.
        /// </summary>
        private void StartThread()
        {
            ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo()
            {
                Priority = m_tPriority,
                Invoker = invokerThreadStart,
                ModuleLogPoint = m_ModuleLogPoint,
                Name = m_Name,
                Log = m_DoLogThreads
            });
        }

        private void ThreadFuncRelease()
        {
            // Read once, so the finally block removes the entry only if this worker added one.
            bool useLogCaching = m_UseLogCaching;

            try
            {
                if (useLogCaching)
                {
                    lock (m_CurrentUsedThreads.SyncRoot)
                    {
                        // One entry per worker, keyed by thread id, holding the thread and its
                        // start tick for GetRunningThreadStack.
                        m_CurrentUsedThreads[GetCurrentThreadId()] = new object[] { System.Threading.Thread.CurrentThread, (uint)Environment.TickCount };
                    }
                }

                while (true)
                {
                    try
                    {
                        COrientedMessage message = null;

                        if (m_tAbort)
                        {
                            // On shutdown the worker releases its slot and discards every
                            // remaining message.
                            int v = Interlocked.Decrement(ref m_tRunningCount);

                            while (m_MessageQueue1a.TryDequeue(out message)) { }

                            return;
                        }

                        if (!m_MessageQueue1a.TryDequeue(out message))
                        {
                            // The slot is released before the queue is rechecked. A registration
                            // that saw the count at the limit and undid its reservation is then
                            // covered. The worker re-reserves a slot and keeps going if it is
                            // within the limit; if not, a worker started since then holds the
                            // slot.
                            int v = Interlocked.Decrement(ref m_tRunningCount);

                            // A message queued after the failed dequeue, while the count was still at the
                            // limit, started no thread: this one takes it.
                            if (!m_MessageQueue1a.IsEmpty)
                            {
                                if (Interlocked.Increment(ref m_tRunningCount) <= Interlocked.Add(ref m_CurrentMaxThreadCount, 0))
                                {
                                    continue;
                                }

                                Interlocked.Decrement(ref m_tRunningCount);
                            }

                            return;
                        }

                        // A subscriber removed after registration has its message's payload
                        // disposed if possible, and the message is skipped.
                        ISubscriber s = m_Subscribers[message.SubscriberId] as ISubscriber;

                        if (s == null)
                        {
                            if (message.Message is IDisposable)
                            {
                                (message.Message as IDisposable).Dispose();
                            }

                            continue;
                        }

                        // For CSubscriberSingle this may only park the message and return, leaving
                        // the worker already inside to run it.
                        s.PerformMessage(message);
                    }
                    catch (ThreadAbortException)
                    {
                        // The abort is cancelled and the loop is left; the finally block below
                        // still removes the thread entry.
                        System.Threading.Thread.ResetAbort();
                        break;
                    }
                    catch (System.Exception ex)
                    {
                        // Any other exception is logged and the worker moves on to the next
                        // message.
                        Log.Write(ex.ToString());
                        continue;
                    }
                }
            }
            finally
            {
                if (useLogCaching)
                {
                    lock (m_CurrentUsedThreads.SyncRoot)
                    {
                        m_CurrentUsedThreads.Remove(GetCurrentThreadId());
                    }
                }
            }
        }
    }
}
