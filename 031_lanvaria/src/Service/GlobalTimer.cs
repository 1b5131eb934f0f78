/*
 * Schedules one-shot or repeating delegate calls keyed by a sender object and timed with
 * Environment.TickCount. m_SignalTicks holds the entries sorted by remaining wait, and m_Senders
 * maps each sender to its single entry; m_Lock guards both. One thread at Highest priority sleeps
 * until the head entry is due or until m_TimerEvent signals a change. It then hands each due entry
 * to a ThreadedSubscribedQueue, or to a new thread when the queue is disabled, and re-queues
 * repeating entries. The static constructor calls Init, so the thread starts as soon as the class
 * is first used.
 */
using System;
using System.Collections;
using System.Threading;

namespace lanvaria.Service
{
	public class GlobalTimer
	{
		/// <summary>
		/// One scheduled call; signaltick is the absolute unsigned tick at which it fires.
		/// </summary>
		private class CTimerInfo
		{
			public object sender;
			public UInt32 signaltick;
			public Delegate handler;
			public object[] eventparams;
			public bool autostop;
			public UInt32 interval;
			public UInt32 starttick;

			/// <summary>
			/// The unsigned subtraction wraps, so a result above 0x7fffffff means the tick has
			/// passed and 0 is returned. For example, signaltick 100 and now 150 gives a huge
			/// value, so the result is 0. This also survives TickCount wrapping: signaltick 10 with
			/// now 4294967290 gives 16.
			/// </summary>
			public UInt32 remain(UInt32 now)
			{
				UInt32 wait = signaltick - now;
				if(wait >0x7fffffff)
					return 0;
				return wait; 
			}

			public CTimerInfo(object s, UInt32 t, Delegate h, object[] e)
			{
				sender = s;
				signaltick = t;
				handler = h;
				eventparams = e;
			}
		}

		private static object m_Lock = new object(); 
		/// <summary>
		/// Holds one entry per sender, so starting a timer for a sender replaces that sender's
		/// previous entry.
		/// </summary>
		private static System.Collections.Hashtable m_Senders = new Hashtable();
		/// <summary>
		/// Sorted ascending by remaining time, so index 0 is always the next entry due.
		/// </summary>
		private static System.Collections.ArrayList m_SignalTicks = new System.Collections.ArrayList();
		/// <summary>
		/// Set when the head of the list changes, so the timer thread can recompute how long to
		/// sleep.
		/// </summary>
		private static ManualResetEvent m_TimerEvent = new ManualResetEvent(false);
		private static bool m_Started = false;
		/// <summary>
		/// Read from Timer_ThreadCountLimit; zero or less means no queue is created and each fired
		/// entry gets its own thread.
		/// </summary>
		private static int m_ThreadLimitCount = 50;
		private static UInt32 m_LastActiveTick = 0;
		private static ThreadedSubscribedQueue m_InvokerQueue;

		static GlobalTimer()
		{
			GlobalTimer.Init();
		}

		/// <summary>
		/// Returns false if the timer is already started; Int32.Parse throws on a non-numeric
		/// setting.
		/// </summary>
		public static bool Init()
		{
			if(m_Started)
				return false;

			m_ThreadLimitCount = Int32.Parse(lanvaria.Classes.AppConfiguration.AppSettings.Get("Timer_ThreadCountLimit", "50"));
			if(m_ThreadLimitCount>0)
			{
				m_InvokerQueue = new ThreadedSubscribedQueue(m_ThreadLimitCount, false);
				Lanvaria.Common.Utils.MethodInvokerObject invoker = new Lanvaria.Common.Utils.MethodInvokerObject(PerformMessage);
				m_InvokerQueue.Subscribe(Guid.Empty, invoker);
				m_InvokerQueue.SetLogInfo("GlobalTimer", "TimerInvoker", false);
			}

			m_Started = true;

			ResourceCounter.StartThread(
						new lanvaria.Service.ResourceCounter.CThreadStartInfo()
						{
							ModuleLogPoint = "GlobalTimer",
							Name = "TimerThread",
							Log = false,
							Priority = ThreadPriority.Highest,
							Invoker = new ThreadStart(TimerThreadFunc)
						}
						);
			return true;
		}

		public static int GetCurrentCount()
		{
			return m_SignalTicks.Count;
		}

		public static UInt32 GetLastActiveTick()
		{
			return m_LastActiveTick;
		}

		private static void TimerThreadFunc()
		{
			lanvaria.LogServer.Log.Write("GlobalTimer activated.");
			while(true)
			{
				// Sleeps one hour when nothing is scheduled; otherwise sleeps for the head entry's
				// remaining milliseconds.
				int waittime = 3600000;
				lock(m_Lock)
				{
					if(m_SignalTicks.Count > 0)
					{
						CTimerInfo first = m_SignalTicks[0] as CTimerInfo;
						waittime = (int)(first.remain((UInt32)Environment.TickCount));
					}
				}
				// A signalled event means the list changed, so the thread resets the event and
				// recomputes its wait; a timeout or a zero wait falls through to dispatch.
				if(waittime > 0 && m_TimerEvent.WaitOne(waittime, false))
				{
					lock(m_Lock)
					{
						m_TimerEvent.Reset();
						continue;
					}
				}
				
				lock(m_Lock)
				{
					if(m_SignalTicks.Count == 0)
						continue;
					else
					{
						UInt32 actualtick = (uint)Environment.TickCount;
						m_LastActiveTick = actualtick;
						// Dispatches due entries from the head and stops at the first one not yet
						// due, which is enough because the list is sorted.
						while(m_SignalTicks.Count > 0)
						{
							try
							{
								CTimerInfo info = m_SignalTicks[0] as CTimerInfo;
								if(info.remain(actualtick)==0)
								{//time exeeded.
									if(m_InvokerQueue!=null)
									{
										m_InvokerQueue.RegisterMessageFor(Guid.Empty, info);
									}
									else
									{
										ResourceCounter.StartThread(
											new lanvaria.Service.ResourceCounter.CThreadStartInfo()
											{
												ModuleLogPoint = "GlobalTimer",
												Name = "TimerInvoker",
												Log = false,
												InvokerDelegate = info.handler,
												InvokerParam = info.eventparams
											}
											);
									}
									// Removes the entry from both tables before rescheduling;
									// PutInList adds the sender back to m_Senders.
									m_Senders.Remove(info.sender);
									m_SignalTicks.RemoveAt(0);
									//if calling is not reseted execute again

									if(!info.autostop)
									{
										// The next signal is computed from the previous signal
										// tick rather than from now, so the period does not drift:
										// signaltick 1000 with interval 250 becomes 1250 even if
										// the dispatch ran at 1010.
										info.signaltick = info.signaltick + info.interval;
										PutInList(info);
									}
								}
								else
									break;
							}
							catch(Exception ex)
							{
								lanvaria.LogServer.Log.Write("GlobalTimer error.", ex.ToString());
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs on a queue worker and invokes the handler with the stored parameters.
		/// </summary>
		private static void PerformMessage(object message)
		{
			CTimerInfo info = message as CTimerInfo;
			info.handler.DynamicInvoke(info.eventparams);
		}

		/// <summary>
		/// The public overloads default autostop to true and error logging to true; the Silent
		/// variants turn the logging off.
		/// </summary>
		public static void StartTimer(object sender, double interval, System.Delegate handler)
		{
			StartTimer(sender, interval, handler, null, true, true);
		}
		public static void StartTimer(object sender, double interval, System.Delegate handler, params object[] eventparams)
		{
			StartTimer(sender, interval, handler, eventparams, true, true);
		}

		public static void StartTimer(object sender, double interval, System.Delegate handler, bool autostop)
		{
			StartTimer(sender, interval, handler, null, autostop, true);
		}
		public static void StartTimer(object sender, double interval, System.Delegate handler, object[] eventparams, bool autostop)
		{
			StartTimer(sender, interval, handler, eventparams, autostop, true);
		}

		public static void StartTimerSilent(object sender, double interval, System.Delegate handler)
		{
			StartTimer(sender, interval, handler, null, true, false);
		}
		public static void StartTimerSilent(object sender, double interval, System.Delegate handler, object[] eventparams)
		{
			StartTimer(sender, interval, handler, eventparams, true, false);
		}

		/// <summary>
		/// Raises the thread to Highest priority while working and restores it afterwards. The
		/// interval is truncated to whole milliseconds, so 1500.7 becomes 1500. Any existing entry
		/// for the sender is stopped first, and the thread is woken only when the new entry lands
		/// at the head.
		/// </summary>
		private static void StartTimer(object sender, double intervald, System.Delegate handler, object[] eventparams, bool autostop, bool logerror)
		{
			ThreadPriority oldpriority = Thread.CurrentThread.Priority;
			if(oldpriority != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = ThreadPriority.Highest;

			UInt32 nowtick = (uint)Environment.TickCount;
			UInt32 signaltick = (uint)intervald + nowtick;
			CTimerInfo newitem = new CTimerInfo(sender, signaltick, handler, eventparams);
			newitem.autostop = autostop;
			newitem.starttick = nowtick;
			newitem.interval = (uint)intervald;

			lock(m_Lock)
			{
				if(StopTimer(sender))
				{
					if(logerror)
					lanvaria.LogServer.Log.Write(
						string.Format("gTimer ERROR! Has object on start {0}:{1}.",
						sender.GetHashCode(),
						sender.GetType().ToString()
						)
						);
				}
				int posindex = PutInList(newitem);
				if(posindex == 0)
					m_TimerEvent.Set();
			}

			if(oldpriority != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = oldpriority;
		}

		/// <summary>
		/// Returns false when the sender has no entry. Removing the head wakes the thread so it
		/// does not sleep past the new head. The priority is restored in finally because the method
		/// returns from inside the lock.
		/// </summary>
		public static bool StopTimer(object sender)
		{
			ThreadPriority oldpriority = Thread.CurrentThread.Priority;
			if(oldpriority != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = ThreadPriority.Highest;
			try
			{
				lock(m_Lock)
				{
					CTimerInfo info = m_Senders[sender] as CTimerInfo;
					if(info==null)
						return false;
					m_Senders.Remove(sender);
					int index = m_SignalTicks.IndexOf(info);
					if(index >=0)
					{
						m_SignalTicks.RemoveAt(index);
						if(index==0)
							m_TimerEvent.Set();
					}

					return true;
				}
			}
			finally
			{
				if(oldpriority != ThreadPriority.Highest)
					Thread.CurrentThread.Priority = oldpriority;

			}
		}

		/// <summary>
		/// Must run under m_Lock. It registers the sender, inserts the entry in order and returns
		/// its index, which callers treat as a wake-up signal when it is 0. It first checks quick
		/// cases: an empty list, a spot before the head, a tie with the head (index 1), or a spot
		/// at or after the last entry (append).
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

			UInt32 tick = (uint)Environment.TickCount;
			UInt32 nwait = ninfo.remain(tick);
			CTimerInfo first = m_SignalTicks[0] as CTimerInfo;

			if(nwait < first.remain(tick))
			{
				m_SignalTicks.Insert(0, ninfo);
				return 0;
			}
			else if(nwait == first.remain(tick))
			{
				m_SignalTicks.Insert(1, ninfo);
				return 1;
			}

			CTimerInfo last = m_SignalTicks[count-1] as CTimerInfo;
			if(nwait >= last.remain(tick))
			{
				m_SignalTicks.Add(ninfo);
				return count;
			}

			// Here the head's wait is less than nwait and the last entry's wait is greater. The
			// loop keeps that bracket until end is begin+1 and then inserts at end. For waits
			// [10,20,30,40] and nwait 25: half=1 makes begin 1, half=2 makes end 2, half=1 equals
			// begin, so the entry is inserted at 2.
			int begin = 0;
			int end = count-1;

			while(true)
			{
				int half = (begin + end) >> 1;
				if(half==begin)
				{
					m_SignalTicks.Insert(end, ninfo);
					return end;
				}

				CTimerInfo currinfo = m_SignalTicks[half] as CTimerInfo;
				UInt32 currwait = currinfo.remain(tick);

				if(nwait == currwait)
				{
					m_SignalTicks.Insert(half, ninfo);
					return half;
				}
				else if(nwait > currwait)
				{
					begin = half;
				}
				else
				{
					end = half;
				}
			}
		}
	}
}
