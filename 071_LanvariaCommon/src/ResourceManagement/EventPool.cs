using System;
using System.Collections.Generic;
using System.Threading;
using Lanvaria.Common.Logging;

namespace Lanvaria.Common.ResourceManagement
{
    /// <summary>
    /// Пул событий. Объекты синхронизации - ManualResetEvent.
    /// Пул работает в двух режимах - с кешем событий и без.
    /// <p>
    /// При использовании кеша созданные события сохраняются в список m_AllEvents,
    /// а освобожденные события помещаются в список m_UnusedMREs и выдаются повторно.
    /// </p>
    /// <p>
    /// Без кеша каждое событие создается заново, а при освобождении закрывается.
    /// </p>
    /// </summary> 
    public class EventPool
    {
        /// <summary>
        /// лог
        /// </summary>
        private Log m_Log;
        /// <summary>
        /// стек доступных событий. Это массив объектов ManualResetEvent
        /// </summary>
        private List<ManualResetEvent> m_UnusedMREs = new List<ManualResetEvent>();
        /// <summary>
        /// массив всех используемых событий
        /// </summary>
        private List<EventWaitHandle> m_AllEvents = new List<EventWaitHandle>();
        /// <summary>
        /// Объект синхронизации для заимствования событий
        /// </summary>
        private object m_LockObjectEvent = new object();
        /// <summary>
        /// Счетчик событий
        /// </summary>
        private int m_EventsCount;
        /// <summary>
        /// признак использования кеша событий
        /// </summary>
        private bool m_UseEventCache;
        /// <summary>
        ///  счетчик ошибок
        /// </summary>
        private int m_ErrorsCount;

        /// <summary>
        ///  конструктор
        /// </summary>
        public EventPool(Log log)
        {
            m_Log = log;
        }

        /// <summary>
        /// Создать объект синхронизации.  
        /// Синхронизация осуществляется через ManualResetEvent.
        /// </summary>
        public ManualResetEvent CreateEvent(bool initialstate)
        {
            // Returns an event owned by the caller, who must hand it back through DisposeEvent.
            ManualResetEvent hr = null;
            // если работаем с пулом событий, то найти в пуле первое доступное для использования
            if (m_UseEventCache)
            {
                // The lock keeps two callers from taking the same cached event.
                lock (m_LockObjectEvent)
                {
                    // The loop takes cached events until one can be set to the requested state;
                    // broken entries are dropped, and an empty list ends with a new event.
                    while (hr == null)
                    {
                        // если список доступных событий содержит доступные объекты
                        if (m_UnusedMREs.Count > 0)
                        {
                            // формируем доступный объект
                            hr = m_UnusedMREs[0];
                            // Events are taken from the front, so the oldest returned event is
                            // reused first.
                            m_UnusedMREs.RemoveAt(0);
                            if (hr == null)
                            {
                                // A null entry is discarded and the loop tries the next one.
                                m_Log.Warning("EventPool.CreateEvent -- found null mre in hash");
                            }
                            else
                            {
                                try
                                {
                                    // A reused event may be in any state, so it is forced to the
                                    // requested initial state.
                                    if (initialstate)
                                        hr.Set();
                                    else
                                        hr.Reset();

                                    break;
                                }
                                catch (ObjectDisposedException)
                                {
                                    m_Log.Warning("EventPool.CreateEvent -- found disposed mre in hash");
                                    // A disposed or failing event is not put back in the list; it
                                    // is dropped and the search goes on.
                                    hr = null;
                                }
                                catch (Exception e)
                                {
                                    m_Log.Warning("EventPool.CreateEvent -- found error mre in hash:\n {0}", e.ToString());
                                    hr = null;
                                }
                            }
                        }
                        else
                        {
                            // m_AllEvents is filled only in cache mode; without the cache, events
                            // are not recorded.
                            hr = new ManualResetEvent(initialstate);
                            m_AllEvents.Add(hr);
                            break;
                        }
                    }
                }
            }
            else
            {
                hr = new ManualResetEvent(initialstate);
            }

            // m_EventsCount counts events handed out and not yet returned: three creates and one
            // dispose leave 2.
            Interlocked.Increment(ref m_EventsCount);
            return hr;

        }

        /// <summary>
        /// Освободить событие. При использовании кеша вернуть событие в пул. Иначе 
        /// просто закрыть событие.
        /// 
        /// Возвращаемое в пул событие переводится в сигнальное состояние.
        /// </summary>
        public void DisposeEvent(ref ManualResetEvent wh)
        {
            // A null argument changes no event and is counted in ErrorsCount instead.
            if (wh != null)
            {
                // The mode is read at return time, so an event created before UseEventCache was
                // switched on is still pooled.
                if (m_UseEventCache)
                {
                    ManualResetEvent hr = wh;
                    // A pooled event is left signalled, so a thread still waiting on it is
                    // released rather than blocked.
                    wh.Set();
                    // The caller's reference is cleared through ref, so it cannot go on using an
                    // event now owned by the pool.
                    wh = null;
                    // поместить объект в список доступных
                    lock (m_LockObjectEvent)
                    {
                        m_UnusedMREs.Add(hr);
                    }
                }
                else
                {
                    // Without the cache the handle is closed and cannot be used again.
                    wh.Close();
                    wh = null;
                }

                Interlocked.Decrement(ref m_EventsCount);
            }
            else
                Interlocked.Increment(ref m_ErrorsCount);
        }

        // Свойства

        /// <summary>
        /// Запросить количество выдаваемых событий
        /// </summary>
        public int CountEvents
        {
            get { return m_EventsCount; }
        }

        /// <summary>
        /// Использовать кеш событий
        /// </summary>
        public bool UseEventCache
        {
            get { return m_UseEventCache; }
            set { m_UseEventCache = value; }
        }

        /// <summary>
        /// Получить количество ошибок
        /// </summary>
        public int ErrorsCount
        {
            get { return m_ErrorsCount; }
        }
    }
}
