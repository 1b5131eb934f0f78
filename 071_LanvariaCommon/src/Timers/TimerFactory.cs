/*
 * Wraps System.Threading.Timer behind ITimer. Start records the interval, the mode and one of two
 * callback shapes, then creates the timer, and Stop disposes it. A one-shot timer stops itself
 * after its callback runs.
 */
using System;
using System.Threading;

namespace Lanvaria.Common.Timers
{
    public class TimerFactory: ITimerFactory
    {
        public ITimer Create()
        {
            return new TimerWrapper();            
        }        
    }
    
    internal class TimerWrapper: ITimer
    {
        private Timer m_Timer;

        private int m_Interval;
        private bool m_Periodical;
        private Action m_Callback;
        private Action<object> m_CallbackWithState;
        private object m_State;

        public TimerWrapper()
        {

        }

        /// <summary>
        /// Ignored while a timer exists, so a second Start has no effect until Stop.
        /// </summary>
        public void Start(int interval, bool periodical, Action callback)
        {
            if (m_Timer == null)
            {
                m_Interval = interval;
                m_Periodical = periodical;
                m_Callback = callback;
                m_CallbackWithState = null;
                m_State = null;

                CreateTimerInternal();
            }
        }

        public void Start(int interval, bool periodical, Action<object> callback, object state)
        {
            if (m_Timer == null)
            {
                m_Interval = interval;
                m_Periodical = periodical;
                m_Callback = null;
                m_CallbackWithState = callback;
                m_State = state;

                CreateTimerInternal();
            }
        }

        public void Stop()
        {
            // using disposes the timer captured before the field is cleared, and does nothing when
            // no timer exists.
            using (m_Timer)
            {
                m_Timer = null;
            }
        }

        private void CreateTimerInternal()
        {
            // Due time and period are in milliseconds, and a period of -1 disables repeats, giving
            // a one-shot timer.
            m_Timer = new Timer(TimerCallback, null, m_Interval, m_Periodical? m_Interval: -1);
        }

        private void TimerCallback(object state)
        {
            Timer firedTimer = m_Timer;
            try
            {
                if (m_Callback != null)
                {
                    m_Callback();
                }
                else
                {
                    m_CallbackWithState(m_State);
                }
            }
            finally
            {
                // Comparing with firedTimer avoids stopping a newer timer: if the callback called
                // Stop and then Start, m_Timer holds the new timer, which is left running.
                if (!m_Periodical && m_Timer == firedTimer)
                {                    
                    Stop();
                }
            }
        }
    }
}
