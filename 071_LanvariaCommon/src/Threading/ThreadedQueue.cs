/*
 * Runs a caller-supplied invoker on queued message objects in a worker thread. RegisterMessage
 * enqueues each message under a shared lock and either starts a worker through ResourceCounter or,
 * when one is already running, signals the event to wake it. The worker, picked by ThreadModel,
 * takes messages under the lock, swapping the two queues when more than one is waiting so it can
 * run the invoker on the whole batch outside the lock while producers keep filling the other
 * queue. Release workers exit once the queue is empty, Hold workers block on the event until new
 * messages or Dispose, and HoldTmp workers exit after an idle second. ThreadModel must be set
 * while no worker is running; Dispose marks the queue aborted so later registrations are refused
 * and the worker clears both queues.
 */
using Lanvaria.Common.ResourceManagement;
using Lanvaria.Common.Threading;
using Lanvaria.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Lanvaria.Common.Threading
{
    /// <summary>
    /// Поточная очередь из сообшений. Запускает в отдельном потоке метод, параметром которого является сообщение из очереди. Устойчива к состоянию гонки.
    /// </summary>
    public class ThreadedQueue
    {
        #region Private Fields

        const Boolean m_IsUsingCache = true;

        /// <summary>
        /// Logging settings filled by SetLogInfo and copied into the start info each time
        /// StartThread launches a worker.
        /// </summary>
        string m_ModuleLogPoint = "";
        string m_Name = "";
        Boolean m_DoLogThreads = false;

        /// <summary>
        /// Called with each message on the worker thread, always outside m_LockObj, so a slow or
        /// blocking invoker does not hold up RegisterMessage.
        /// </summary>
        readonly MethodInvokerObject m_Invoker;
        /// <summary>
        /// Guards both queue references, the m_tIsRunning transitions and the creation and closing
        /// of m_Event.
        /// </summary>
        readonly Object m_LockObj;

        /// <summary>
        /// Producers only ever enqueue here; the worker swaps this reference with m_MessageQueue2
        /// when it holds more than one message.
        /// </summary>
        Queue m_MessageQueue;
        /// <summary>
        /// Holds the batch the worker drains outside the lock; CurrentCountNoLock counts it as
        /// still pending.
        /// </summary>
        Queue m_MessageQueue2;

        ThreadPriority m_tPriority = ThreadPriority.Normal;
        Boolean m_tIsBackground = true;

        /// <summary>
        /// Default Release model needs no event, so m_Event stays null until ThreadModel selects
        /// Hold or HoldTmp.
        /// </summary>
        EThreadModel m_ThreadModel = EThreadModel.Release;
        /// <summary>
        /// Reset by a Hold or HoldTmp worker under the lock before it waits and set by
        /// RegisterMessage under the lock after an enqueue, so a message that arrives between the
        /// unlock and WaitOne still wakes the worker.
        /// </summary>
        ManualResetEvent m_Event;

        /// <summary>
        /// The three worker delegates are built once in the constructor; invokerThreadStart points
        /// at the one for the current model and is what StartThread hands to the new thread.
        /// </summary>
        ThreadStart invokerRelease;
        ThreadStart invokerHold;
        ThreadStart invokerHoldTmp;
        ThreadStart invokerThreadStart;

        /// <summary>
        /// True from the moment RegisterMessage starts a worker until that worker finds nothing to
        /// do (or sees the abort flag) inside the lock, so at most one worker is started per run.
        /// </summary>
        volatile Boolean m_tIsRunning;
        /// <summary>
        /// Set by Dispose and never cleared, so a disposed queue stays unusable.
        /// </summary>
        volatile Boolean m_tAbort;

        /// <summary>
        /// Использовать система повышения приоритета потоков, в критических секциях
        /// </summary>
        volatile Boolean m_UseBasicLockPriority = false;
        /// <summary>
        /// Базовый приоритет критических секций
        /// </summary>
        ThreadPriority m_BasicLockPriority = ThreadPriority.Normal;

        #endregion

        #region public constructors/destructor
        public ThreadedQueue(MethodInvokerObject invoker)
        {
            // The invoker is called unconditionally by every worker model, so it is rejected here
            // rather than failing on the worker thread.
            if (invoker == null) throw new ArgumentNullException("invoker");

            m_Invoker = invoker;
            m_MessageQueue = new Queue();
            m_MessageQueue2 = new Queue();
            m_LockObj = new Object();

            invokerRelease = new ThreadStart(ThreadFuncRelease);
            invokerHold = new ThreadStart(ThreadFuncHold);
            invokerHoldTmp = new ThreadStart(ThreadFuncHoldTmp);

            // Matches the Release default of m_ThreadModel until the ThreadModel setter changes
            // both.
            invokerThreadStart = invokerRelease;
        }

        /// <summary>
        /// Деструктор
        /// </summary>
        ~ThreadedQueue()
        {
            // The finalizer reuses Dispose, which sets the abort flag and, in Hold, wakes a
            // waiting worker so it can exit.
            Dispose();
        }

        /// <summary>
        /// Инициализация информации о лог-файле
        /// </summary>
        /// <param name="modulelogpoint"></param>
        /// <param name="name"></param>
        /// <param name="dolog"></param>
        public void SetLogInfo(string modulelogpoint, string name, Boolean dolog)
        {
            // Takes effect only for workers started afterwards, since StartThread reads these
            // fields when building the start info.
            m_ModuleLogPoint = modulelogpoint;
            m_Name = name;
            m_DoLogThreads = dolog;
        }
        #endregion

        #region properties
        /// <summary>
        /// Приоритет потоков
        /// </summary>
        public ThreadPriority tPriority
        {
            // Read by StartThread when a worker is launched; changing it does not affect a worker
            // already running.
            get { return m_tPriority; }
            set { m_tPriority = value; }
        }
        public Boolean tIsBackground
        {
            get { return m_tIsBackground; }
            set { m_tIsBackground = value; }
        }
        /// <summary>
        /// Использовать ли глобальную систему повышения приоритетов в критичеких секциях.
        /// </summary>
        public Boolean UseBasicLockPriority
        {
            get { return m_UseBasicLockPriority; }
        }
        /// <summary>
        /// Базовый приоритет критических секций - не стоит устанавливать выше ThreadPriority.Normal.
        /// </summary>
        public ThreadPriority BasicLockPriority
        {
            get { return m_BasicLockPriority; }
        }
        /// <summary>
        /// ThreadModel assignment can be a bit long since it waits for critical section lock.
        /// </summary>
        public EThreadModel ThreadModel
        {
            get { return m_ThreadModel; }
            set
            {
                lock (m_LockObj)
                {
                    // Changing the model under a live worker would leave its delegate and event
                    // out of step, so the setter only works between runs; it takes the lock so it
                    // waits for an in-flight RegisterMessage or worker step.
                    if (m_tIsRunning) throw new Exception("Thread is already started");
                    m_ThreadModel = value;

                    // Release closes any event left from a previous Hold model, while HoldTmp and
                    // Hold create one only if none exists yet.
                    switch (m_ThreadModel)
                    {
                        case EThreadModel.Release:
                            invokerThreadStart = invokerRelease;
                            CloseEvent();
                            break;
                        case EThreadModel.HoldTmp:
                            invokerThreadStart = invokerHoldTmp;
                            CreateEvent();
                            break;
                        case EThreadModel.Hold:
                            invokerThreadStart = invokerHold;
                            CreateEvent();
                            break;
                    }
                }
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Включение системы повышения приоритета в критических секциях с заданным базовым приоритетом
        /// </summary>
        /// <param name="basic"></param>
        public void SetupBasicLockPriority(ThreadPriority basic)
        {
            // Turning the system on makes every later critical section in this class call the
            // shared priority helpers around its lock.
            m_UseBasicLockPriority = true;
            m_BasicLockPriority = basic;
        }

        #endregion

        #region private members

        /// <summary>
        /// Returns the value that the matching RestoreThreadPriority call gets back in a finally
        /// block; when the system is off it returns Normal and the restore call does nothing with
        /// it.
        /// </summary>
        private ThreadPriority UpdateThreadPriority()
        {
            if (m_UseBasicLockPriority)
                return Objects.Utils.UpdateThreadPriority_Basic(m_BasicLockPriority);

            return ThreadPriority.Normal;
        }

        private void RestoreThreadPriority(ThreadPriority tp)
        {
            if (m_UseBasicLockPriority)
                Objects.Utils.RestoreThreadPriority_Basic(tp, m_BasicLockPriority);  
        }

        /// <summary>
        /// Добавление сообщения в очередь на обработку
        /// </summary>
        /// <param name="message">Сообщение для обработки</param>
        public Boolean RegisterMessage(Object message)
        {
            // The priority adjustment wraps the lock so it is undone in finally even when the
            // method returns early from inside the lock.
            ThreadPriority tp = UpdateThreadPriority();

            try
            {
                lock (m_LockObj)
                {
                    // After Dispose the message is not queued and false tells the caller so.
                    if (m_tAbort)
                        return false;

                    m_MessageQueue.Enqueue(message);
                    // Starting the worker and setting the flag both happen under the lock, so the
                    // new worker cannot observe m_tIsRunning before it is set and cannot clear it
                    // early.
                    if (m_tIsRunning == false)
                    {
                        StartThread();
                        m_tIsRunning = true;
                    }
                    else
                    {
                        // A running Release worker loops back to the queue by itself; only the
                        // waiting models need the event set to wake up.
                        switch (m_ThreadModel)
                        {
                            case EThreadModel.HoldTmp:
                            case EThreadModel.Hold:
                                m_Event.Set();
                                break;
                        }
                    }

                    return true;
                }
            }
            finally
            {
                RestoreThreadPriority(tp);
            }
        }
        /// <summary>
        /// Количество сообщений в очереди на обработку
        /// </summary>
        public Int32 CurrentCount
        {
            get
            {
                ThreadPriority tp = UpdateThreadPriority();

                try
                {
                    // The lock gives a count of both queues that is not torn by a swap happening
                    // in the worker.
                    lock (m_LockObj)
                        return CurrentCountNoLock;
                }
                finally
                {
                    RestoreThreadPriority(tp);
                }
            }
        }
        /// <summary>
        /// Количество сообщений в очереди на обработку без блокировки
        /// </summary>
        public Int32 CurrentCountNoLock
        {
            // Sums pending messages and the batch the worker is draining; read without the lock, a
            // concurrent swap can make the sum momentarily inconsistent.
            get { return m_MessageQueue.Count + m_MessageQueue2.Count; }
        }
        /// <summary>
        /// Очистка очереди на обработку
        /// </summary>
        public void ClearQueue()
        {
            ThreadPriority tp = UpdateThreadPriority();
            try
            {
                // Only pending messages are dropped; a batch already moved to m_MessageQueue2 is
                // still delivered to the invoker.
                lock (m_LockObj) 
                    m_MessageQueue.Clear();
            }
            finally
            {
                RestoreThreadPriority(tp);
            }
        }

        /// <summary>
        /// Завершение работы очереди
        /// 2011-12-11 - добавил проверку ThreadModel на EThreadModel.Release
        /// </summary>
        public void Dispose()
        {
            // Setting the flag before taking the lock makes RegisterMessage refuse new messages
            // even while Dispose waits for the lock.
            m_tAbort = true;
            ThreadPriority tp = UpdateThreadPriority();

            try
            {
                lock (m_LockObj)
                {
                    // With no worker, or a Release worker that checks the flag at the top of each
                    // loop, there is nothing to wake, so any event is simply closed.
                    if (m_tIsRunning == false || m_ThreadModel == EThreadModel.Release)
                    {
                        CloseEvent();
                        return;
                    }

                    // Only Hold waits without a timeout and needs the event set to notice the
                    // abort; a HoldTmp worker notices it after its one-second wait ends, and it
                    // closes the event itself on exit.
                    switch (m_ThreadModel)
                    {
                        case EThreadModel.Hold:
                            if (m_Event != null)
                                m_Event.Set();
                            break;
                    }
                }
            }
            finally
            {
                RestoreThreadPriority(tp);
            }
        }
        #endregion

        #region private members

        #region StartThread (and ModelThread Event management)
        private void StartThread()
        {
            ResourceCounter.CThreadStartInfo cinfo = new ResourceCounter.CThreadStartInfo();
            cinfo.Priority = tPriority;
            // The delegate chosen by the ThreadModel setter decides which of the three loops the
            // new thread runs.
            cinfo.Invoker = invokerThreadStart;
            cinfo.ModuleLogPoint = m_ModuleLogPoint;
            cinfo.Name = m_Name;
            cinfo.Log = m_DoLogThreads;

            ResourceCounter.StartThread(cinfo);
        }
        private void CreateEvent()
        {
            // Keeps an existing event when switching between Hold and HoldTmp.
            if (m_Event != null)
                return;

            m_Event = ResourceCounter.CreateEvent(false);
        }
        private void CloseEvent()
        {
            if (m_Event == null)
                return;

            // Passed by reference so ResourceCounter can update the field itself.
            ResourceCounter.DisposeEvent(ref m_Event); 
        }
        #endregion

        #region Methods

        #region ThreadFuncRelease

        /// <summary>
        /// Поточная функция обработки сообщений из очереди
        /// </summary>
        private void ThreadFuncRelease()
        {
            // Each pass either takes work under the lock and invokes outside it, or ends the
            // thread; exceptions from the invoker are swallowed and the loop continues.
            while (true)
            {
                try
                {
                    Object message = null;
                    ThreadPriority tp = UpdateThreadPriority();

                    try
                    {
                        lock (m_LockObj)
                        {
                            // The abort check is made under the lock, so queued messages are
                            // discarded rather than invoked once Dispose has run.
                            if (m_tAbort)
                            {
                                m_MessageQueue.Clear();
                                m_MessageQueue2.Clear();
                                m_tIsRunning = false;
                                return;
                            }

                            // With two or more waiting, the whole queue becomes the batch; for
                            // example A, B, C queued gives a swap, the worker invokes A, B, C
                            // outside the lock while a new D goes into the now-empty
                            // m_MessageQueue.
                            if (m_MessageQueue.Count > 1)
                            {
                                // Memory storage for only 2 queues - in parallel and not separately. 

                                Queue qtmp = m_MessageQueue2;
                                m_MessageQueue2 = m_MessageQueue;
                                m_MessageQueue = qtmp;
                            }
                            else if (m_MessageQueue.Count > 0)
                            {
                                // A single message is taken directly; if a batch is still
                                // unfinished, the message is appended behind it so it is invoked
                                // after those items.
                                message = m_MessageQueue.Dequeue();
                                if (m_MessageQueue2.Count > 0)
                                    m_MessageQueue2.Enqueue(message);
                            }
                            else
                            {
                                // Clearing the flag under the lock means the next RegisterMessage
                                // will see it and start a fresh worker.
                                m_tIsRunning = false;
                                return;
                            }
                        }
                    }
                    finally
                    {
                        RestoreThreadPriority(tp);
                    }

                    // Non-empty batch: drain it all; otherwise the single dequeued message is
                    // invoked directly.
                    if (m_MessageQueue2.Count > 0)
                    {
                        while (m_MessageQueue2.Count > 0)
                        {
                            message = m_MessageQueue2.Dequeue();
                            m_Invoker(message);
                        }
                    }
                    else
                        m_Invoker(message);
                }
                catch (ThreadAbortException)
                {
                    // Cancels the abort so the thread can return normally instead of propagating
                    // it.
                    Thread.ResetAbort();
                    return;
                }
                catch
                {
                }
            }
        }
        #endregion
        #region ThreadFuncHold

        /// <summary>
        /// Поточная функция обработки сообщений из очереди
        /// </summary>
        private void ThreadFuncHold()
        {
            // Same take-and-invoke cycle as ThreadFuncRelease, but an empty queue makes the thread
            // wait on the event instead of ending.
            while (true)
            {
                try
                {
                    Object message = null;
                    bool doWait = false;
                    ThreadPriority tp = UpdateThreadPriority();

                    try
                    {
                        lock (m_LockObj)
                        {
                            if (m_tAbort)
                            {
                                // Unlike Release, this worker owns the event and closes it on
                                // abort, after Dispose has set it to wake this loop.
                                m_MessageQueue.Clear();
                                m_MessageQueue2.Clear();
                                CloseEvent();
                                m_tIsRunning = false;
                                return;
                            }

                            if (m_MessageQueue.Count > 1)
                            {
                                // Memory storage for only 2 queues - in parallel and not separately. 

                                Queue qtmp = m_MessageQueue2;
                                m_MessageQueue2 = m_MessageQueue;
                                m_MessageQueue = qtmp;

                                doWait = false;
                            }
                            else if (m_MessageQueue.Count > 0)
                            {
                                message = m_MessageQueue.Dequeue();
                                if (m_MessageQueue2.Count > 0)
                                    m_MessageQueue2.Enqueue(message);
                                doWait = false;
                            }
                            else
                            {
                                // Reset happens under the lock, so any Set from RegisterMessage
                                // after this point stays signalled until WaitOne runs.
                                m_Event.Reset();
                                doWait = true;
                            }
                        }
                    }
                    finally
                    {
                        RestoreThreadPriority(tp);
                    }

                    // When doWait is set, WaitOne blocks without timeout until RegisterMessage or
                    // Dispose sets the event.
                    if (!doWait)
                    {
                        if (m_MessageQueue2.Count > 0)
                        {
                            while (m_MessageQueue2.Count > 0)
                            {
                                message = m_MessageQueue2.Dequeue();
                                m_Invoker(message);
                            }
                        }
                        else
                            m_Invoker(message);
                    }
                    else
                        m_Event.WaitOne();
                }
                catch (ThreadAbortException)
                {
                    // Cancels the abort so the thread can return normally instead of propagating
                    // it.
                    Thread.ResetAbort();
                    return;
                }
                catch
                {
                }
            }
        }
        #endregion
        #region ThreadFuncHoldTmp

        /// <summary>
        /// Аналогично ThreadFuncHold но завершает поток если в течение секунды не было сообщений.
        /// </summary>
        private void ThreadFuncHoldTmp()
        {
            // Counts one-second waits that ended without a signal; any message taken resets it to
            // 0.
            Int32 waits = 0;

            while (true)
            {
                try
                {
                    Object message = null;
                    bool doWait = false;
                    ThreadPriority tp = UpdateThreadPriority();

                    try
                    {
                        lock (m_LockObj)
                        {

                            if (m_tAbort)
                            {
                                m_MessageQueue.Clear();
                                m_MessageQueue2.Clear();
                                CloseEvent();
                                m_tIsRunning = false;
                                return;
                            }

                            if (m_MessageQueue.Count > 1)
                            {
                                // Memory storage for only 2 queues - in parallel and not separately. 

                                Queue qtmp = m_MessageQueue2;
                                m_MessageQueue2 = m_MessageQueue;
                                m_MessageQueue = qtmp;

                                waits = 0;
                                doWait = false;
                            }
                            else if (m_MessageQueue.Count > 0)
                            {
                                message = m_MessageQueue.Dequeue();
                                if (m_MessageQueue2.Count > 0)
                                    m_MessageQueue2.Enqueue(message);
                                waits = 0;
                                doWait = false;
                            }
                            else
                            {
                                // One idle timeout is enough: after a second with no message the
                                // next empty check ends the thread, and a later RegisterMessage
                                // starts a new one.
                                if (waits > 0)
                                {
                                    m_tIsRunning = false;
                                    return;
                                }

                                // Reset under the lock so a Set from RegisterMessage after this
                                // point is not lost.
                                m_Event.Reset();
                                doWait = true;
                            }
                        }
                    }
                    finally
                    {
                        RestoreThreadPriority(tp);
                    }


                    if (!doWait)
                    {
                        if (m_MessageQueue2.Count > 0)
                        {
                            while (m_MessageQueue2.Count > 0)
                            {
                                message = m_MessageQueue2.Dequeue();
                                m_Invoker(message);
                            }
                        }
                        else
                            m_Invoker(message);
                    }
                    else
                    {
                        // A timeout increments waits; a signal (new message) leaves it unchanged,
                        // and the next pass takes the message and resets it.
                        if (m_Event.WaitOne(1000, false) == false)
                        {
                            waits++;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                    return;
                }
                catch
                {
                }
            }
        }
        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Selects the worker loop: Release ends when the queue is empty, HoldTmp waits up to one
        /// second for more before ending, Hold waits until Dispose.
        /// </summary>
        public enum EThreadModel : int
        {
            Release = 0,
            HoldTmp = 1,
            Hold = 2
        }
    }
}
