using System;
using System.Threading;
using Lanvaria.Common.Logging;

namespace Lanvaria.Common.ResourceManagement
{
    /// <summary>
    /// Класс, представляющий поток, способный выполнять задачи. После выполнения задачи
    /// поток возвращается в пул потоков. Если в пуле уже есть поток, то вместо создания
    /// нового будет выполняться запрошенная операция в потоке из кеша.
    /// </summary>
    internal class CachedThread
    {
        /// <summary>
        /// Событие: разбудить спящий поток и выполнить работу
        /// </summary>
        private ManualResetEvent m_ResetEvent;

        /// <summary>
        /// Стартовая информация
        /// </summary>
        private volatile ThreadStartInfo m_ThreadStartInfo;

        /// <summary>
        /// объект потока
        /// </summary>
        private Thread m_ObjectThread;

        /// <summary>
        /// ид. потока
        /// </summary>
        private int m_ThreadId;

        /// <summary>
        /// статик счетчик
        /// </summary>
        private static int m_CachedCounter;

        /// <summary>
        /// ссылка на пул потоков
        /// </summary>
        private ThreadPool m_ThreadPool;

        /// <summary>
        /// ссылка на пул событий
        /// </summary>
        private EventPool m_EventPool;

        private Log m_Log = new DummyLog();

        /// <summary>
        /// Конструктор
        /// </summary>
        public CachedThread(ThreadPool threadPool, EventPool eventPool)
        {
            m_EventPool = eventPool;
            m_ThreadPool = threadPool;

            // The event starts non-signalled, so the new thread parks at WaitOne until Invoke
            // hands it a job.
            m_ResetEvent = m_EventPool.CreateEvent(false);
            m_ObjectThread = m_ThreadPool.CreateThread(ThreadFunc);
            // A background thread does not keep the process alive while it is parked in the pool.
            m_ObjectThread.IsBackground = true;

            // The thread starts at once and blocks on the event; no job runs until Invoke sets it.
            m_ObjectThread.Start();
        }
        /// <summary>
        /// Деструктор
        /// </summary>
        ~CachedThread()
        {
            // Finalizer: returns the event to the pool and releases the thread record if the
            // thread has not already done so on exit.
            if (m_ResetEvent != null)
                m_EventPool.DisposeEvent(ref m_ResetEvent);

            if (m_ObjectThread != null)
                m_ThreadPool.DisposeThread(m_ObjectThread);
        }

        /// <summary>
        /// Разбудить спящий поток
        /// </summary>
        public void Invoke(ThreadStartInfo startinfo)
        {
            // Priority is applied before the event is set, so the job starts at the requested
            // priority.
            m_ObjectThread.IsBackground = true;
            m_ObjectThread.Priority = startinfo.Priority;

            // The start info is stored before Set, so the woken thread always reads this job and
            // not the previous one.
            m_ThreadStartInfo = startinfo;
            m_ResetEvent.Set(); // входим в цикл ThreadFunc
        }

        /// <summary>
        /// Получить объект-поток
        /// </summary>
        public Thread ObjectThread
        {
            get { return m_ObjectThread; }
        }

        /// <summary>
        /// Получить ид. потока
        /// </summary>
        public int ThreadId
        {
            get { return m_ThreadId; }
        }

        /// <summary>
        /// Парковочная функция
        /// </summary>
        private void ThreadFunc()
        {
            try
            {
                int tid;
                int cn;

                tid = Thread.CurrentThread.ManagedThreadId;
                cn = Interlocked.Increment(ref m_CachedCounter);
                // Names look like "poolThread #3(12)" for the third thread started in the process,
                // with managed id 12. Thread.Name can be assigned only once, which is why it is
                // set on first run only.
                m_ObjectThread.Name = String.Format("poolThread #{0}({1})", cn, tid);

                tid = Thread.CurrentThread.ManagedThreadId;
                bool finished = false;
                // finished is never set in this method, so the loop ends through an exception or
                // abort, or once the runtime's shutdown has started (a job may reset its abort).
                while (!finished && !Environment.HasShutdownStarted)
                {
                    // A ManualResetEvent stays signalled until the Reset below, so one Set runs
                    // exactly one pass of the loop.
                    m_ResetEvent.WaitOne();

                    // проверяем параметры - запись в лог
                    if (m_ThreadStartInfo == null)
                    {
                        // A wake-up without start info runs nothing, but the thread is still reset
                        // and returned to the pool.
                        m_Log.Error("CachedThread.ThreadFunc -- starting cached thread. null param");
                    }
                    else
                    {
                        // определить имя
                        string name = "";
                        // For any other invoker type the name stays empty and nothing is run
                        // below.
                        switch (m_ThreadStartInfo.InvokerType)
                        {
                            case ThreadStartInfo.EInvokerType.ThreadStart:
                                name = String.Format("{0}.{1}", m_ThreadStartInfo.ModuleLogPoint, m_ThreadStartInfo.Invoker.Method.Name);
                                break;
                            case ThreadStartInfo.EInvokerType.CommonHandler:
                                name = String.Format("{0}.{1}", m_ThreadStartInfo.ModuleLogPoint, m_ThreadStartInfo.InvokerAlternative.Method.Name);
                                break;
                            case ThreadStartInfo.EInvokerType.Delegate:
                                name = String.Format("{0}.{1}", m_ThreadStartInfo.ModuleLogPoint, m_ThreadStartInfo.InvokerDelegate.Method.Name);
                                break;
                        }

                        try
                        {
                            m_Log.Write("CachedThread.ThreadFunc -- started '{0}'", name);

                            // запуск
                            switch (m_ThreadStartInfo.InvokerType)
                            {
                                case ThreadStartInfo.EInvokerType.ThreadStart:
                                    m_ThreadStartInfo.Invoker();
                                    break;

                                case ThreadStartInfo.EInvokerType.CommonHandler:
                                    m_ThreadStartInfo.InvokerAlternative(m_ThreadStartInfo.InvokerParam);
                                    break;

                                case ThreadStartInfo.EInvokerType.Delegate:
                                    // DynamicInvoke wraps exceptions thrown by the target in
                                    // TargetInvocationException; the catch below logs the wrapper.
                                    m_ThreadStartInfo.InvokerDelegate.DynamicInvoke(m_ThreadStartInfo.InvokerParam);
                                    break;
                            }

                            m_Log.Write("CachedThread.ThreadFunc -- finished");
                        }
                        catch (ThreadAbortException)
                        {
                            m_Log.Write("CachedThread.ThreadFunc -- aborted");
                            // ResetAbort cancels the abort, so an aborted job does not kill the
                            // worker and it goes back to the pool; the abort of the runtime's
                            // shutdown is let through.
                            if (!Environment.HasShutdownStarted) Thread.ResetAbort();
                        }
                        catch (Exception e)
                        {
                            // A failing job is only logged; the thread survives and is reused.
                            m_Log.Error("CachedThread.ThreadFunc -- (internal) {0}", e);
                        }
                    }

                    // перезагрузить состояние потока и вернуть в пул
                    m_ThreadStartInfo = null;
                    // Priority is restored so the next job does not inherit the previous one's
                    // setting.
                    m_ObjectThread.Priority = ThreadPriority.Normal;
                    // Reset must come before PushThread: once the thread is back in the pool,
                    // Invoke may Set the event for the next job, and a later Reset would swallow
                    // that signal.
                    m_ResetEvent.Reset();
                    m_ThreadPool.PushThread(this);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                // Any exception outside a job ends the thread; an abort here ends it silently.
                m_Log.Error("CachedThread.ThreadFunc -- (external) {0}", e);
            }
            finally
            {
                // On exit the thread is released and unregistered, and the object is no longer
                // usable for Invoke.
                m_ThreadPool.DisposeThread(Thread.CurrentThread);
                m_ObjectThread = null;
                m_Log.Write("CachedThread.ThreadFunc -- thread has exited");
                m_ThreadPool.RemoveThread(this);
            }
        }
    }
}
