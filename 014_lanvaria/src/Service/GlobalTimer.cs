/*
 * Runs a single process-wide timer thread that fires delegates after a delay, once or repeatedly.
 * Pending entries sit in m_SignalTicks, ordered by time left, and m_Senders maps each sender
 * object to its single pending entry; m_Lock guards both. StartTimer and StopTimer edit the list
 * and signal m_TimerEvent when its head changes. The timer thread sleeps until the head is due or
 * the event fires, then passes due entries to a bounded invoker queue or, when the configured
 * limit is zero or less, starts a thread for each.
 */
using System;
using System.Collections;
using System.Threading;

namespace lanvaria.Service
{
	public class GlobalTimer
	{
		private class CTimerInfo
		{
			public object sender;
			public uint signaltick;
			public Delegate handler;
			public object [] eventparams;
			public bool autostop;
			public uint interval;
			public uint starttick;
			/// <summary>
			/// Gives the time left in ms by unsigned subtraction, so a TickCount rollover between
			/// start and signal still gives the right gap; a result above Int32.MaxValue means the
			/// signal tick has passed, e.g. signaltick 100 and now 150 wrap to about 4.29e9, so it
			/// returns 0.
			/// </summary>
			public uint remain(uint now)
			{
				uint rem = this.signaltick - now;
				if(rem > Int32.MaxValue)
					rem = 0;
				return rem;
			}
			public CTimerInfo(object s, uint t, Delegate h, object [] e){this.sender = s; this.signaltick = t; this.handler = h; this.eventparams = e;}
		}
		static private object		m_Lock = new object(); 
		static private Hashtable		m_Senders = new Hashtable();
		static private ArrayList		m_SignalTicks = new ArrayList();
		static private ManualResetEvent	m_TimerEvent = new ManualResetEvent(false);
		static private bool			m_Started = false;
		static private int			m_ThreadLimitCount = 50; //сколько может быть нитей в таймере

        static private ThreadedSubscribedQueue m_InvokerQueue;

		static GlobalTimer()
		{
			Init();
		}

        /// <summary>
        /// Called from the static constructor; once the timer has started, later calls return
        /// false. Timer_ThreadCountLimit defaults to 50 and sets the number of threads in the
        /// invoker queue.
        /// </summary>
        public static bool Init()
        {
			if (m_Started) 
				return false;

            m_ThreadLimitCount = int.Parse(Classes.AppConfiguration.AppSettings.Get("Timer_ThreadCountLimit", "50"));

            if (m_ThreadLimitCount > 0)
            {
                m_InvokerQueue = new ThreadedSubscribedQueue(m_ThreadLimitCount, false);

                Objects.MethodInvokerObject voidinvoker = new Objects.MethodInvokerObject(PerformMessage);
                m_InvokerQueue.Subscribe(Guid.Empty, voidinvoker);
                m_InvokerQueue.SetLogInfo("GlobalTimer", "TimerInvoker", false);

            }

			m_Started = true;

			ResourceCounter.CThreadStartInfo si = new ResourceCounter.CThreadStartInfo();
			si.ModuleLogPoint = "GlobalTimer";
			si.Name ="TimerThread";
			si.Log = false;
			si.Priority = ThreadPriority.Highest;
			si.Invoker = new ThreadStart(TimerThreadFunc);
			ResourceCounter.StartThread(si);

            return true;
		}

		public static int GetCurrentCount()
		{
			return m_SignalTicks.Count;
		}

		private static void TimerThreadFunc()
		{
			LogServer.Log.Write("GlobalTimer активирован.");
			while(true)
			{
				// With nothing pending, the thread sleeps at most an hour unless StartTimer
				// signals a new head.
				int waittime = 60 * 60 * 1000;
				lock(m_Lock)
				{
					if(m_SignalTicks.Count > 0)
					{
						CTimerInfo ti = m_SignalTicks[0] as CTimerInfo;
						waittime = (int)ti.remain((uint)Environment.TickCount);
					}
				}
				// A signal means the head changed, so the wait is computed again; a timeout or a
				// zero wait falls through to fire the due entries.
				if(waittime > 0 && m_TimerEvent.WaitOne(waittime, false))
				{
					lock(m_Lock)
					{
						// The reset happens before the list is read again at the top of the loop,
						// so a head added in between is still seen.
						m_TimerEvent.Reset();
						continue;
					}
				}
				lock(m_Lock)
				{

					// Fires each entry whose time is up, stopping at the first one still in the
					// future because the list is sorted.
					while(m_SignalTicks.Count > 0)
					{
						try
						{
							CTimerInfo ti = m_SignalTicks[0] as CTimerInfo;
							if(ti.remain((uint)Environment.TickCount) == 0)
							{
                                if (m_InvokerQueue != null)
                                {
                                    m_InvokerQueue.RegisterMessageFor(Guid.Empty, ti);
                                }
                                else
                                {
                                    ResourceCounter.CThreadStartInfo si = new ResourceCounter.CThreadStartInfo();
                                    si.ModuleLogPoint = "GlobalTimer";
                                    si.Name = "TimerInvoker";
                                    si.Log = false;
                                    si.InvokerDelegate = ti.handler;
                                    si.InvokerParam = ti.eventparams;

                                    ResourceCounter.StartThread(si);
                                }
								m_Senders.Remove(ti.sender);
								m_SignalTicks.RemoveAt(0);
                                if (!ti.autostop)
                                {
                                    // A repeating timer advances from its previous signal tick
                                    // rather than from now, so its period does not drift with
                                    // handler or wake-up delay; PutInList registers the sender
                                    // again.
                                    ti.signaltick += ti.interval;
                                    PutInList(ti);
                                }
							}
							else
							{
								break;	
							}
						}
						catch(System.Exception ee)
						{
							LogServer.Log.Write("GlobalTimer error.", ee.ToString());
						}

					}

				}
			}
		}

        /// <summary>
        /// Runs on an invoker queue thread; DynamicInvoke passes eventparams as the handler's
        /// arguments, so they must match its signature.
        /// </summary>
        private static void PerformMessage(object message)
        {
            CTimerInfo param = message as CTimerInfo;
            param.handler.DynamicInvoke(param.eventparams);
        }

		/// <summary>
		/// The public overloads default to one-shot timers (autostop true) and log when a sender's
		/// earlier timer is replaced; the Silent forms skip that log.
		/// </summary>
		public static void StartTimer(object sender, double interval, System.Delegate handler)
		{
			StartTimer(sender, interval, handler, null, true, true);
		}
		public static void StartTimer(object sender, double interval, System.Delegate handler, object [] eventparams)
		{
			StartTimer(sender, interval, handler, eventparams, true, true);
		}
		public static void StartTimer(object sender, double interval, System.Delegate handler, bool autostop)
		{
			StartTimer(sender, interval, handler, null, autostop, true);
		}
		public static void StartTimer(object sender, double interval, System.Delegate handler, object [] eventparams, bool autostop)
		{
			StartTimer(sender, interval, handler, eventparams, autostop, true);
		}
		public static void StartTimerSilent(object sender, double interval, System.Delegate handler)
		{
			StartTimer(sender, interval, handler, null, true, false);
		}
		public static void StartTimerSilent(object sender, double interval, System.Delegate handler, object [] eventparams)
		{
			StartTimer(sender, interval, handler, eventparams, true, false);
		}
		/// <summary>
		/// The interval is in milliseconds and truncated to uint, e.g. 1500.7 becomes 1500. The
		/// calling thread runs at Highest priority for the call and gets its old priority back
		/// afterwards.
		/// </summary>
		private static void StartTimer(object sender, double intervald, System.Delegate handler, object [] eventparams, bool autostop, bool logerror)
		{
			ThreadPriority curr_tp = Thread.CurrentThread.Priority;
			if(curr_tp != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = ThreadPriority.Highest;

			uint curr     = (uint)Environment.TickCount;
			uint interval = (uint)intervald;
			uint newtime  = curr + interval;

			CTimerInfo ninfo = new CTimerInfo(sender, newtime, handler, eventparams);
			ninfo.autostop = autostop;
			ninfo.starttick = curr;
			ninfo.interval = interval;
			lock(m_Lock)
			{
				// A sender holds at most one timer: an existing one is stopped and replaced.
				if(StopTimer(sender) && logerror)
					LogServer.Log.Write(String.Format("gTimer ERROR! Has object on start {0}:{1}.", sender.GetHashCode(), sender.GetType().ToString()));

				int n = PutInList(ninfo);
				// Index 0 means the new entry is now the earliest, so the timer thread is woken to
				// shorten its wait.
				if(n == 0)
					m_TimerEvent.Set();
			}
			if(curr_tp != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = curr_tp;

		}
		/// <summary>
		/// Returns true only when sender had a pending entry; removing the head wakes the timer
		/// thread so it waits for the new head instead.
		/// </summary>
		public static bool StopTimer(object sender)
		{
			ThreadPriority curr_tp = Thread.CurrentThread.Priority;
			if(curr_tp != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = ThreadPriority.Highest;

			try
			{
				lock(m_Lock)
				{
					CTimerInfo ti = m_Senders[sender] as CTimerInfo;
					if(ti == null)
						return false;
					m_Senders.Remove(sender);
					int ind = m_SignalTicks.IndexOf(ti);
					if(ind >= 0) 
					{
						m_SignalTicks.RemoveAt(ind);
						if(ind == 0)
							m_TimerEvent.Set();
					}
					return true;
				}
			}			
			finally
			{
				if(curr_tp != ThreadPriority.Highest)
					Thread.CurrentThread.Priority = curr_tp;
			} 
		}
		/// <summary>
		/// Inserts the entry into the list, which stays in ascending order of time left, records
		/// the sender in m_Senders and returns the index used.
		/// </summary>
		private static int PutInList(CTimerInfo ninfo)
		{
            int count = m_SignalTicks.Count;
            m_Senders[ninfo.sender] = ninfo;

			if(count == 0) 
			{
				m_SignalTicks.Add(ninfo);
				return 0;
			}
			uint now = (uint)Environment.TickCount;
			uint nremain = ninfo.remain(now);
			CTimerInfo fti = m_SignalTicks[0] as CTimerInfo;
			if(nremain < fti.remain(now))
			{
				m_SignalTicks.Insert(0, ninfo);
				return 0;
			}
			else if(nremain == fti.remain(now))
			{
				// A tie with the head is inserted right after it, so the earlier entry fires
				// first.
				m_SignalTicks.Insert(1, ninfo);
				return 1;
			}
			CTimerInfo lti = m_SignalTicks[count - 1] as CTimerInfo;
			if(nremain >= lti.remain(now))
			{
				m_SignalTicks.Add(ninfo);
				return count;
			}
			// Binary search keeps remain[left] <= nremain < remain[right]; e.g. with times 10, 20,
			// 30, 40 and nremain 25, the range narrows to left 1 and right 2, and the entry is
			// inserted at 2.
			int left = 0;
			int right = count - 1;
			while(true)
			{
				int c = (left + right) / 2;
				if(c == left) 
				{
					m_SignalTicks.Insert(right, ninfo);
					return right;
				}
				CTimerInfo cti = m_SignalTicks[c] as CTimerInfo;
				uint time = cti.remain(now);
				// On a tie in the middle, the new entry goes before the equal one.
				if(nremain == time)
				{
					m_SignalTicks.Insert(c, ninfo);
					return c;
				}
				else if(nremain > time)
					left = c;
				else 
					right = c;
			}
		}
       
	}
}
