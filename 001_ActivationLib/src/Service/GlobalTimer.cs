/*
 * Runs a process-wide timer. Pending timers sit in one list kept sorted by time left, plus a
 * hashtable keyed by sender, so each sender has at most one pending timer. StartTimer replaces any
 * timer the sender already has, inserts the new one and wakes the background thread if the new one
 * is now first; StopTimer removes a timer and wakes the thread if it removed the first. A single
 * Highest-priority thread sleeps until the first entry is due or the event is set, then fires
 * every due entry. Entries fire through a bounded invoker queue, or through a new thread per call
 * when the configured limit is 0 or less. Every list and table access is made under m_Lock.
 */
using System;
using System.Collections;
using System.Threading;
using ActivationLib.Classes;
using ActivationLib.LogServer;
using ActivationLib.Objects;

namespace ActivationLib.Service
{
	internal class GlobalTimer
	{
		private class CTimerInfo
		{
			public object sender;

			public uint signaltick;

			public Delegate handler;

			public object[] eventparams;

			public bool autostop;

			public uint interval;

			public uint starttick;

			/// <summary>
			/// Returns the milliseconds until signaltick using unsigned, wrap-tolerant subtraction;
			/// results above int.MaxValue mean the tick has passed and are clamped to 0. Example:
			/// signaltick 100, now 150 gives 4294967246, so 0; now 40 gives 60.
			/// </summary>
			public uint remain(uint now)
			{
				uint result = this.signaltick - now;
				if (result > 2147483647u)
				{
					result = 0u;
				}
				return result;
			}

			public CTimerInfo(object s, uint t, Delegate h, object[] e)
			{
				this.sender = s;
				this.signaltick = t;
				this.handler = h;
				this.eventparams = e;
			}
		}

		private static object m_Lock;

		/// <summary>
		/// Maps each sender to its single pending CTimerInfo; StopTimer finds entries by sender
		/// through this table.
		/// </summary>
		private static Hashtable m_Senders;

		/// <summary>
		/// Sorted ascending by remain(), so index 0 is always the next timer due.
		/// </summary>
		private static ArrayList m_SignalTicks;

		/// <summary>
		/// Set whenever the first entry changes, cutting the timer thread's wait short so it can
		/// recompute.
		/// </summary>
		private static ManualResetEvent m_TimerEvent;

		private static bool m_Started;

		private static int m_ThreadLimitCount;

		private static ThreadedSubscribedQueue m_InvokerQueue;

		/// <summary>
		/// Calls Init, so the timer thread starts on first use of the class; later Init calls
		/// return false because m_Started is already true.
		/// </summary>
		static GlobalTimer()
		{
			GlobalTimer.m_Lock = new object();
			GlobalTimer.m_Senders = new Hashtable();
			GlobalTimer.m_SignalTicks = new ArrayList();
			GlobalTimer.m_TimerEvent = new ManualResetEvent(false);
			GlobalTimer.m_Started = false;
			GlobalTimer.m_ThreadLimitCount = 50;
			GlobalTimer.Init();
		}

		public static bool Init()
		{
			bool started = GlobalTimer.m_Started;
			bool result;
			if (started)
			{
				result = false;
			}
			else
			{
				// int.Parse throws on a non-numeric setting. A value of 0 or less leaves
				// m_InvokerQueue null, which switches firing to one new thread per handler call.
				GlobalTimer.m_ThreadLimitCount = int.Parse(AppConfiguration.AppSettings.Get("Timer_ThreadCountLimit", "50"));
				if (GlobalTimer.m_ThreadLimitCount > 0)
				{
					GlobalTimer.m_InvokerQueue = new ThreadedSubscribedQueue(GlobalTimer.m_ThreadLimitCount, false);
					MethodInvokerObject invoker = new MethodInvokerObject(GlobalTimer.PerformMessage);
					// Firing registers each due CTimerInfo under this same Guid.Empty key, and
					// PerformMessage receives it.
					GlobalTimer.m_InvokerQueue.Subscribe(Guid.Empty, invoker);
					GlobalTimer.m_InvokerQueue.SetLogInfo("GlobalTimer", "TimerInvoker", false);
				}
				GlobalTimer.m_Started = true;
				ResourceCounter.CThreadStartInfo threadStartInfo = new ResourceCounter.CThreadStartInfo();
				threadStartInfo.ModuleLogPoint = "GlobalTimer";
				threadStartInfo.Name = "TimerThread";
				threadStartInfo.Log = false;
				threadStartInfo.Priority = ThreadPriority.Highest;
				threadStartInfo.Invoker = new ThreadStart(GlobalTimer.TimerThreadFunc);
				ResourceCounter.StartThread(threadStartInfo);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Reads the count without taking m_Lock.
		/// </summary>
		public static int GetCurrentCount()
		{
			return GlobalTimer.m_SignalTicks.Count;
		}

		private static void TimerThreadFunc()
		{
			for (;;)
			{
				// Waits one hour when nothing is pending; a StartTimer that adds the first entry
				// sets the event and ends the wait early.
				int ms = 3600000;
				object waitLock = GlobalTimer.m_Lock;
				bool gotLock = false;
				try
				{
					Monitor.Enter(waitLock, ref gotLock);
					if (GlobalTimer.m_SignalTicks.Count > 0)
					{
						GlobalTimer.CTimerInfo rInfo = GlobalTimer.m_SignalTicks[0] as GlobalTimer.CTimerInfo;
						// A due first entry gives ms = 0, which skips WaitOne and goes straight to
						// firing.
						ms = (int)rInfo.remain((uint)Environment.TickCount);
					}
				}
				finally
				{
					if (gotLock)
					{
						Monitor.Exit(waitLock);
					}
				}
				// True means the event was set because the list changed: reset it and loop to
				// reread the first entry. A timeout or ms = 0 goes to firing.
				if (ms > 0 && GlobalTimer.m_TimerEvent.WaitOne(ms, false))
				{
					object resetLock = GlobalTimer.m_Lock;
					bool gotLock2 = false;
					try
					{
						Monitor.Enter(resetLock, ref gotLock2);
						// The loop rereads the list after the reset, so a change signalled before
						// the reset is still seen.
						GlobalTimer.m_TimerEvent.Reset();
					}
					finally
					{
						if (gotLock2)
						{
							Monitor.Exit(resetLock);
						}
					}
				}
				else
				{
					object signalLock = GlobalTimer.m_Lock;
					bool gotLock3 = false;
					try
					{
						Monitor.Enter(signalLock, ref gotLock3);
						// Fires entries in list order and stops at the first one not yet due,
						// because the list is sorted.
						while (GlobalTimer.m_SignalTicks.Count > 0)
						{
							try
							{
								GlobalTimer.CTimerInfo targetInfo = GlobalTimer.m_SignalTicks[0] as GlobalTimer.CTimerInfo;
								if (targetInfo.remain((uint)Environment.TickCount) == 0u)
								{
									if (GlobalTimer.m_InvokerQueue != null)
									{
										GlobalTimer.m_InvokerQueue.RegisterMessageFor(Guid.Empty, targetInfo);
									}
									else
									{
										ResourceCounter.CThreadStartInfo threadStartInfo = new ResourceCounter.CThreadStartInfo();
										threadStartInfo.ModuleLogPoint = "GlobalTimer";
										threadStartInfo.Name = "TimerInvoker";
										threadStartInfo.Log = false;
										threadStartInfo.InvokerDelegate = targetInfo.handler;
										threadStartInfo.InvokerParam = targetInfo.eventparams;
										ResourceCounter.StartThread(threadStartInfo);
									}
									// The entry is removed from both collections before a
									// repeating timer is put back, so PutInList can record it
									// afresh.
									GlobalTimer.m_Senders.Remove(targetInfo.sender);
									GlobalTimer.m_SignalTicks.RemoveAt(0);
									if (!targetInfo.autostop)
									{
										// The interval is added to the previous due tick, not to
										// the current time, which keeps a fixed cadence. Example:
										// tick 5000, interval 1000, fired at 5300: the next tick
										// is 6000. If the tick has already passed, remain is 0 and
										// the entry fires again in this same loop.
										targetInfo.signaltick += targetInfo.interval;
										GlobalTimer.PutInList(targetInfo);
									}
								}
								else
								{
									break;
								}
							}
							catch (Exception ex)
							{
								// The error is logged and the while loop carries on.
								Log.Write("GlobalTimer error.", ex.ToString());
							}
						}
					}
					finally
					{
						if (gotLock3)
						{
							Monitor.Exit(signalLock);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs on an invoker-queue thread. DynamicInvoke passes eventparams as the argument array,
		/// which is null for the overloads that take none.
		/// </summary>
		private static void PerformMessage(object message)
		{
			GlobalTimer.CTimerInfo targetInfo = message as GlobalTimer.CTimerInfo;
			targetInfo.handler.DynamicInvoke(targetInfo.eventparams);
		}

		/// <summary>
		/// The public overloads default to a one-shot timer (autostop true) that logs when it
		/// replaces an existing timer for the sender.
		/// </summary>
		public static void StartTimer(object sender, double interval, Delegate handler)
		{
			GlobalTimer.StartTimer(sender, interval, handler, null, true, true);
		}

		public static void StartTimer(object sender, double interval, Delegate handler, object[] eventparams)
		{
			GlobalTimer.StartTimer(sender, interval, handler, eventparams, true, true);
		}

		public static void StartTimer(object sender, double interval, Delegate handler, bool autostop)
		{
			GlobalTimer.StartTimer(sender, interval, handler, null, autostop, true);
		}

		public static void StartTimer(object sender, double interval, Delegate handler, object[] eventparams, bool autostop)
		{
			GlobalTimer.StartTimer(sender, interval, handler, eventparams, autostop, true);
		}

		/// <summary>
		/// The same as StartTimer, except that replacing an existing timer for the sender is not
		/// logged.
		/// </summary>
		public static void StartTimerSilent(object sender, double interval, Delegate handler)
		{
			GlobalTimer.StartTimer(sender, interval, handler, null, true, false);
		}

		public static void StartTimerSilent(object sender, double interval, Delegate handler, object[] eventparams)
		{
			GlobalTimer.StartTimer(sender, interval, handler, eventparams, true, false);
		}

		private static void StartTimer(object sender, double intervald, Delegate handler, object[] eventparams, bool autostop, bool logerror)
		{
			ThreadPriority oldPriority = Thread.CurrentThread.Priority;
			if (oldPriority != ThreadPriority.Highest)
			{
				Thread.CurrentThread.Priority = ThreadPriority.Highest;
			}
			uint now = (uint)Environment.TickCount;
			// The fractional part of the interval is dropped. The limit wraps like TickCount: now
			// 4294967000 plus 1000 gives 704, and remain(now) is still 1000.
			uint interval = (uint)intervald;
			uint limit = now + interval;
			GlobalTimer.CTimerInfo ninfo = new GlobalTimer.CTimerInfo(sender, limit, handler, eventparams);
			ninfo.autostop = autostop;
			ninfo.starttick = now;
			ninfo.interval = interval;
			object listLock = GlobalTimer.m_Lock;
			bool gotLock = false;
			int index;
			try
			{
				Monitor.Enter(listLock, ref gotLock);
				// Monitor is reentrant, so StopTimer can take m_Lock again here. A true result
				// means the sender already had a pending timer, which is replaced.
				if (GlobalTimer.StopTimer(sender))
				{
					if (logerror)
					{
						Log.Write(string.Format("gTimer ERROR! Has object on start {0}:{1}.", sender.GetHashCode(), sender.GetType().ToString()));
					}
				}
				index = GlobalTimer.PutInList(ninfo);
				// The new timer is now first, so the thread must shorten its wait.
				if (index == 0)
				{
					GlobalTimer.m_TimerEvent.Set();
				}
			}
			finally
			{
				if (gotLock)
				{
					Monitor.Exit(listLock);
				}
			}
			if (oldPriority != ThreadPriority.Highest)
			{
				Thread.CurrentThread.Priority = oldPriority;
			}
		}

		public static bool StopTimer(object sender)
		{
			ThreadPriority oldPriority = Thread.CurrentThread.Priority;
			if (oldPriority != ThreadPriority.Highest)
			{
				Thread.CurrentThread.Priority = ThreadPriority.Highest;
			}
			bool result;
			try
			{
				object listLock = GlobalTimer.m_Lock;
				bool gotLock = false;
				try
				{
					Monitor.Enter(listLock, ref gotLock);
					// Hashtable lookup uses the sender's Equals and GetHashCode.
					GlobalTimer.CTimerInfo tInfo = GlobalTimer.m_Senders[sender] as GlobalTimer.CTimerInfo;
					if (tInfo == null)
					{
						result = false;
						return result;
					}
					GlobalTimer.m_Senders.Remove(sender);
					int index = GlobalTimer.m_SignalTicks.IndexOf(tInfo);
					if (index >= 0)
					{
						GlobalTimer.m_SignalTicks.RemoveAt(index);
						// Removing the first entry wakes the thread so it waits for the new first
						// entry instead.
						if (index == 0)
						{
							GlobalTimer.m_TimerEvent.Set();
						}
					}
					result = true;
					return result;
				}
				finally
				{
					if (gotLock)
					{
						Monitor.Exit(listLock);
					}
				}
			}
			finally
			{
				if (oldPriority != ThreadPriority.Highest)
				{
					Thread.CurrentThread.Priority = oldPriority;
				}
			}
		}

		private static int PutInList(GlobalTimer.CTimerInfo ninfo)
		{
			int count = GlobalTimer.m_SignalTicks.Count;
			GlobalTimer.m_Senders[ninfo.sender] = ninfo;
			int result;
			if (count == 0)
			{
				GlobalTimer.m_SignalTicks.Add(ninfo);
				result = 0;
			}
			else
			{
				uint now = (uint)Environment.TickCount;
				uint nval = ninfo.remain(now);
				GlobalTimer.CTimerInfo fInfo = GlobalTimer.m_SignalTicks[0] as GlobalTimer.CTimerInfo;
				// Fast paths: earlier than the first entry goes to index 0; equal to the first
				// goes to index 1; at or after the last is appended.
				if (nval < fInfo.remain(now))
				{
					GlobalTimer.m_SignalTicks.Insert(0, ninfo);
					result = 0;
				}
				else
				{
					if (nval == fInfo.remain(now))
					{
						GlobalTimer.m_SignalTicks.Insert(1, ninfo);
						result = 1;
					}
					else
					{
						GlobalTimer.CTimerInfo lInfo = GlobalTimer.m_SignalTicks[count - 1] as GlobalTimer.CTimerInfo;
						if (nval >= lInfo.remain(now))
						{
							GlobalTimer.m_SignalTicks.Add(ninfo);
							result = count;
						}
						else
						{
							// Here remain[left] < nval < remain[right]. The search halves the
							// range until the two are adjacent, then inserts at right. Example:
							// remains 10, 20, 30, 40 and nval 25: mid 1 moves left to 1, mid 2
							// moves right to 2, and the entry is inserted at 2.
							int left = 0;
							int right = count - 1;
							while (true)
							{
								int mid = (left + right) / 2;
								if (mid == left)
								{
									GlobalTimer.m_SignalTicks.Insert(right, ninfo);
									break;
								}
								GlobalTimer.CTimerInfo mInfo = GlobalTimer.m_SignalTicks[mid] as GlobalTimer.CTimerInfo;
								uint mval = mInfo.remain(now);
								if (nval == mval)
								{
									// An equal remain inserts before the matching entry.
									GlobalTimer.m_SignalTicks.Insert(mid, ninfo);
									result = mid;
									return result;
								}
								if (nval > mval)
								{
									left = mid;
								}
								else
								{
									right = mid;
								}
							}
							// This is the insertion index; StartTimer only checks it for 0.
							result = right;
						}
					}
				}
			}
			return result;
		}
	}
}
