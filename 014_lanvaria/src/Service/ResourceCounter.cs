/*
 * Runs a process-wide pool of reusable worker threads and keeps counts of the threads, events and
 * timers made through its factory methods. Callers hand work to StartThread or StartThreadLimited
 * as a CThreadStartInfo. An idle CCachedThread is taken from m_ThreadPool or created within the
 * low and high limits; otherwise the job waits in m_Orders, and named limited sections cap how
 * many of their jobs run at once. Each worker blocks on its own event, runs its job, then calls
 * PushThread, which either hands it the next queued order or pools or retires it according to the
 * configured free mode. A 500 ms timer reports the counters to OnWatcher subscribers, drains
 * m_Orders and retires idle workers, while c_Events and c_Timers rise on create and fall on the
 * matching dispose call.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Collections;
using System.Timers;

using lanvaria.Objects;
using lanvaria.Objects.Static;

using ThreadState = System.Threading.ThreadState;

namespace lanvaria.Service
{
	/// <summary>
	/// Summary description for ResourceCounter.
	/// </summary>
	public class ResourceCounter
	{

		//////////////
		/// EVENTS
		//////////////
		private static CommonHandler m_OnWatcher;
		/// <summary>
        /// Watcher delegate
        /// <para>Param params:</para>
        /// <para>c_Timers:      System.Int32</para>
        /// <para>c_Events:      System.Int32</para>
        /// <para>c_Threads:     System.Int32</para>
        /// <para>c_ActiveThread:System.Int32</para>
        /// </summary>
		public static event CommonHandler OnWatcher
		{
			add
			{
                // Lock-free subscribe: read the current delegate, build the combined one, and swap
                // it in only if m_OnWatcher still holds the value read; if another thread changed
                // it meanwhile, CompareExchange returns that newer value and the loop retries with
                // it.
                CommonHandler handler = m_OnWatcher;
                CommonHandler handler1;
                do
                {
                    handler1 = handler;
                    CommonHandler handler2 = (CommonHandler)Delegate.Combine(handler1, value);
                    handler = Interlocked.CompareExchange(ref m_OnWatcher, handler2, handler1);
                }
                while ((object)handler != (object)handler1);
			}
			remove
			{
                // Same compare-and-swap retry loop as add, using Delegate.Remove instead of
                // Combine.
                CommonHandler handler = m_OnWatcher;
                CommonHandler handler1;
                do
                {
                    handler1 = handler;
                    CommonHandler handler2 = (CommonHandler)Delegate.Remove(handler1, value);
                    handler = Interlocked.CompareExchange(ref m_OnWatcher, handler2, handler1);
                }
                while ((object)handler != (object)handler1);
			}
		}
		public static void CleanupEvents()
		{
			// Unsubscribes every handler currently in the invocation list, walking from the last
			// to the first through the event's remove accessor.
			if (m_OnWatcher != null)
			{
				Delegate[] list = m_OnWatcher.GetInvocationList();
				for (int a=list.Length-1; a>=0; a--)
				{
					ResourceCounter.OnWatcher -= (CommonHandler)list[a];
				}
			}
		}

		/// <summary>
		/// Static field initializers run in textual order, so building this instance runs Init
		/// before the initializers of the fields declared below it; the fields Init fills from
		/// configuration have no initializer, which keeps those values from being overwritten
		/// afterwards.
		/// </summary>
		static ResourceCounter			m_RC	= new ResourceCounter();

		/// <summary>
		/// Tick of the last watcher-map dump; WatchExecLog reads and updates it under
		/// m_WatchLogTickLockObj.
		/// </summary>
		static volatile uint m_WatchLastLogTick = 0;
		static object m_WatchLogTickLockObj		= new Object();
		/// <summary>
		/// Maps a thread id from Utils.GetCurrentThreadId to text describing what that thread is
		/// running; filled only when WatchResourceThreads is on and dumped by WatchExecLog.
		/// </summary>
		static Hashtable m_WatcherHash			= Hashtable.Synchronized(new Hashtable());

		/// <summary>
		/// When true, pool exhaustion and, for jobs that ask for it, each job start and end are
		/// written to the service log.
		/// </summary>
		static bool						m_ServiceDebug = true;
		static public bool ServiceDebug
		{
			get	{ return m_ServiceDebug; }
			set	{ m_ServiceDebug = value; }
		}
		#region static common function
		/// <summary>
		/// Called once from the private constructor: creates the stop event that paces
		/// CreateThread, starts the 500 ms maintenance timer and reads the pool settings.
		/// CachedThreadFreeMode stays 0 unless the setting parses to 0, 1 or 2; a missing,
		/// non-numeric or out-of-range value such as "5" is ignored. UseEventCache and
		/// CachedAsyncInvocation are on unless set to exactly "0", while the two watch settings are
		/// on only when exactly "1".
		/// </summary>
		static void Init()
		{
			m_StopEvent		= CreateEvent(false);

            m_Timer         = CreateTimer(500);
            m_Timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            m_Timer.Start();

			m_LogEveryThread = lanvaria.Classes.AppConfiguration.AppSettings["LogEveryCachedThreadStart"] == "1";
			m_WatchForThreads= (lanvaria.Classes.AppConfiguration.AppSettings["WatchResourceThreads"] == "1");

			m_CachedThreadFreeMode = 0;
			string val = lanvaria.Classes.AppConfiguration.AppSettings["CachedThreadFreeMode"];
			if (val != null)
			{
                try
                {
                    int tmpval = int.Parse(val);
                    if (tmpval >= 0 && tmpval <= 2)
                    {
                        m_CachedThreadFreeMode = tmpval;
                    }
                }
                catch {
                }
			}

			m_UseEventCache = (lanvaria.Classes.AppConfiguration.AppSettings["UseEventCache"] != "0");
			m_UseCachedInvocation = (lanvaria.Classes.AppConfiguration.AppSettings["CachedAsyncInvocation"] != "0");
		}

		#endregion

		#region
		private ResourceCounter()
		{
			Init();
		}
		#endregion

		#region Private methods
		static void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Stopping first keeps runs from overlapping; the finally block restarts the timer, so
			// the 500 ms interval counts from the end of each run.
			m_Timer.Stop();

			try
			{
				CommonHandler handler = m_OnWatcher;
				if (handler != null)
				{
					// Subscribers get four Int32 values in the order timers, events, threads, busy
					// threads (all workers minus idle ones); an exception from a handler is
					// swallowed so maintenance still runs.
					handler(new object[] { ResourceCounter.c_Timers, ResourceCounter.c_Events, ResourceCounter.c_Threads, m_AllThreads.Count - m_ThreadPool.Count });
				}
			}
			catch
			{ }

			int watcheridvar = 0;
			try
			{
				// Registers this timer thread in the watcher map so a limit message logged from
				// PopThread during CheckOrders can name its caller; the entry is removed again in
				// finally.
				if (m_WatchForThreads)
				{
					watcheridvar = Utils.GetCurrentThreadId();
					m_WatcherHash[watcheridvar] = "RC::Timer_Elapsed";
				}

				// Orders are drained here only when limits apply; in the no-limit branch PopThread
				// always returns a worker, so StartThread never queues.
				if (!b_NoLimit)
				{
					CheckOrders();
				}

				FreeUnusedThreads();
			}
			finally
			{
				if (m_WatchForThreads)
				{
					m_WatcherHash.Remove(watcheridvar);
				}

				m_Timer.Start();
			}
		}

		public static int CountThreads
		{
			get	{ return c_Threads; }
		}

		public static int CountThreadsActive
		{
			get	{ return m_AllThreads.Count - m_ThreadPool.Count; }
		}

		public static int CountInvokers
		{
			get	{ return c_Invokers; }

		}

		public static int CountEvents
		{
			get	{ return c_Events; }
		}

		public static int CountTimers
		{
			get	{ return c_Timers; }
		}

		public static int CountErrors
		{
			get	{ return c_Errors; }
		}

		/// <summary>
		/// Stores the lock that a worker releases when its job is aborted while holding it; only
		/// the last registered lock is kept.
		/// </summary>
		public static void RegisterRWLock(RWLockManager rwlock)
		{
			m_rwlock = rwlock;
		}

		/// <summary>
		/// Counts workers not idle in the pool; a worker calling PushThread is still counted here,
		/// which is why PushThread compares c_UsedThreads - 1.
		/// </summary>
		static int c_UsedThreads
		{
			get {return m_AllThreads.Count - m_ThreadPool.Count;}
		}

		/// <summary>
		/// Retires idle workers, only in free mode 2, where PushThreadAction stamps LastUsageTick.
		/// Each pool entry is dequeued once and either re-enqueued or marked for removal, so
		/// survivors keep their order. For example at tick 5000 a worker last used at 3500 has rt =
		/// 1500 &gt; 1000 and is removed.
		/// </summary>
		static void FreeUnusedThreads()
		{
			if (m_CachedThreadFreeMode != 2)
			{
				return;
			}

			ThreadPriority pprio = Thread.CurrentThread.Priority;
			if (pprio != ThreadPriority.Highest)
			{
				Thread.CurrentThread.Priority = ThreadPriority.Highest;
			}

			uint currenttick = (uint)Environment.TickCount;
			CCachedThread cachedThread;
			Hashtable toremove = new Hashtable();

			lock(m_ThreadPool.SyncRoot)
			{
				int tpcount = m_ThreadPool.Count;
				for (int a=0; a<tpcount; a++)
				{
					cachedThread = m_ThreadPool.Dequeue() as CCachedThread;
					uint rt = currenttick - cachedThread.LastUsageTick;
					// Unsigned subtraction copes with TickCount wrapping; a stamp taken after
					// currenttick makes rt wrap to a value above int.MaxValue, so that worker is
					// kept rather than treated as long idle.
					if (rt > 1000 && rt < int.MaxValue)
					{
						toremove[cachedThread.GetHashCode()] = cachedThread;
					}
					else
					{
						m_ThreadPool.Enqueue(cachedThread);
					}
					
				}
				// Called under the pool lock, which in this class also guards m_AllThreads;
				// removed workers get Exit set, waking them so they leave their loop.
				RemoveThreads(toremove);
			}
			if (pprio != ThreadPriority.Highest)
			{
				Thread.CurrentThread.Priority = pprio;
			}

		}

		static CCachedThread PopThread()
		{
			return PopThread(false);
		}
		/// <summary>
		/// Returns an idle or new worker, or null when limits forbid one. Without limits it takes
		/// any idle worker or creates one. With limits, an idle worker is handed out only while
		/// busy workers number below the low limit, or for a Highest-priority job while all workers
		/// number below the high limit; a new worker is created only when the pool is empty and the
		/// total stays below the same bounds, and is then recorded in m_AllThreads.
		/// </summary>
		static CCachedThread PopThread(bool highpriority)
		{
			CCachedThread cachedThread = null;
			if (b_NoLimit)
			{
				ThreadPriority pprio = Thread.CurrentThread.Priority;
				if (pprio != ThreadPriority.Highest)
				{
					Thread.CurrentThread.Priority = ThreadPriority.Highest;
				}

				lock(m_ThreadPool.SyncRoot)
				{
					if (m_ThreadPool.Count>0)
					{
						cachedThread = m_ThreadPool.Dequeue() as CCachedThread;
					}
				}
				if (pprio != ThreadPriority.Highest)
				{
					Thread.CurrentThread.Priority = pprio;
				}

				if (cachedThread == null)
				{
					cachedThread = new CCachedThread();
				}
			}
			else
			{
				ThreadPriority pprio = Thread.CurrentThread.Priority;
				if (pprio != ThreadPriority.Highest)
				{
					Thread.CurrentThread.Priority = ThreadPriority.Highest;
				}

				lock(m_ThreadPool.SyncRoot)
				{
					if (m_ThreadPool.Count >0)
					{
						// With low 10, high 20, 12 workers in all and 10 busy: a normal job gets
						// nothing, while a Highest job gets an idle worker because 12 < 20.
						if (c_UsedThreads < c_LimitThreadMaxLow || (highpriority && m_AllThreads.Count < c_LimitThreadMaxHigh))
						{
							cachedThread = m_ThreadPool.Dequeue() as CCachedThread;
						}
					}
					else if (m_AllThreads.Count < c_LimitThreadMaxLow || (highpriority && m_AllThreads.Count < c_LimitThreadMaxHigh))
					{
						cachedThread = new CCachedThread();
						m_AllThreads.Enqueue(cachedThread);
					}
				}
				if (pprio != ThreadPriority.Highest)
				{
					Thread.CurrentThread.Priority = pprio;
				}
				// A null result is logged with the watcher-map entry of the calling thread, for
				// example "RC::Timer_Elapsed" when the maintenance timer asks.
				if (cachedThread == null && m_ServiceDebug)
				{
					if (m_WatchForThreads)
					{
						object thstr = m_WatcherHash[Utils.GetCurrentThreadId()];
						LogServer.ServiceLog.Write("RC", String.Format("Thread low limit reached (by {0})", thstr == null ? "unknown" : thstr));
					}
					else
					{
						LogServer.ServiceLog.Write("RC", "Thread low limit reached");
					}
				}
			}

			return cachedThread;
		}

		/// <summary>
		/// Like the limited branch of PopThread but bounded only by the high limit; CheckOrders
		/// uses it to move an order that has waited too long.
		/// </summary>
		static CCachedThread PopThreadLimit()
		{
			CCachedThread cachedThread = null;
			ThreadPriority pprio = Thread.CurrentThread.Priority;
			if (pprio != ThreadPriority.Highest)
			{
				Thread.CurrentThread.Priority = ThreadPriority.Highest;
			}

			lock(m_ThreadPool.SyncRoot)
			{
				if (m_ThreadPool.Count >0)
				{
					if (c_UsedThreads < c_LimitThreadMaxHigh)
					{
						cachedThread = m_ThreadPool.Dequeue() as CCachedThread;
					}
				}
				else if (m_AllThreads.Count < c_LimitThreadMaxHigh)
				{
					cachedThread = new CCachedThread();
					m_AllThreads.Enqueue(cachedThread);
				}
			}
			if (pprio != ThreadPriority.Highest)
			{
				Thread.CurrentThread.Priority = pprio;
			}

			return cachedThread;
		}


		static void PushThread(CCachedThread cachedthread)
		{
			PushThread(cachedthread, true);
		}

		/// <summary>
		/// Called when a worker has finished a job (reuselow true) or by CheckOrders for a freshly
		/// popped worker (reuselow false). If orders wait, the worker is given the oldest one at
		/// once instead of being pooled; with reuselow this hand-off happens only while busy
		/// workers other than this one stay under the low limit. Otherwise PushThreadAction pools
		/// or retires it.
		/// </summary>
		static void PushThread(CCachedThread cachedthread, bool reuselow)
		{
			if (b_NoLimit)
			{
				ThreadPriority pprio = Thread.CurrentThread.Priority;
				if (pprio != ThreadPriority.Highest)
				{
					Thread.CurrentThread.Priority = ThreadPriority.Highest;
				}

				PushThreadAction(cachedthread);

				if (pprio != ThreadPriority.Highest)
				{
					Thread.CurrentThread.Priority = pprio;
				}
			}
			else
			{
				ThreadPriority pprio = Thread.CurrentThread.Priority;
				if (pprio != ThreadPriority.Highest)
				{
					Thread.CurrentThread.Priority = ThreadPriority.Highest;
				}

				bool performedorder = false;
				// Count is checked once without the lock to skip locking when nothing waits, then
				// again under it because another thread may have emptied the queue.
				if (m_Orders.Count > 0)
				{
					lock(m_Orders.SyncRoot)
					{
						if (m_Orders.Count > 0)
						{
							// The -1 leaves out this worker, which is not in the pool and so
							// counts as busy. Example: low 10 and 10 busy including this one gives
							// 9 < 10, so it takes the order.
							if (c_UsedThreads - 1 < c_LimitThreadMaxLow || !reuselow)
							{
								CThreadStartInfo startinfo = m_Orders.Dequeue() as CThreadStartInfo;
								// Invoke only stores the job and signals the worker's event; the
								// job itself runs on the worker's thread.
								cachedthread.Invoke(startinfo);
								performedorder = true;
							}
						}
					}
				}
				if (!performedorder)
				{
					PushThreadAction(cachedthread);
				}

				if (pprio != ThreadPriority.Highest)
				{
					Thread.CurrentThread.Priority = pprio;
				}
			}
		}

		/// <summary>
		/// Mode 0 keeps every worker pooled, mode 1 retires the worker after each job, and mode 2
		/// pools it with a timestamp so FreeUnusedThreads can retire it after more than 1000 ms
		/// idle.
		/// </summary>
		static void PushThreadAction(CCachedThread cachedthread)
		{
			switch (m_CachedThreadFreeMode)
			{
				case 0:
					lock(m_ThreadPool.SyncRoot)
					{
						m_ThreadPool.Enqueue(cachedthread);
					}
					break;
				case 1:
					RemoveThread(cachedthread);
					return;
				case 2:
					cachedthread.LastUsageTick = (uint)Environment.TickCount;
					lock(m_ThreadPool.SyncRoot)
					{
						m_ThreadPool.Enqueue(cachedthread);
					}
					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Drops one worker from both lists by rotating each queue once and re-enqueueing
		/// everything but this instance, then marks it removed and sets Exit, which signals its
		/// event so a waiting worker wakes and ends. IsRemoved makes a second call do nothing, as
		/// when the worker's own exit path calls this after mode 1 already did.
		/// </summary>
		static void RemoveThread(CCachedThread cachedthread)
		{
			if (cachedthread.IsRemoved)
			{
				return;
			}

			ThreadPriority pprio = Thread.CurrentThread.Priority;
			if (pprio != ThreadPriority.Highest)
			{
				Thread.CurrentThread.Priority = ThreadPriority.Highest;
			}

			lock(m_ThreadPool.SyncRoot)
			{
				int tpcount = m_ThreadPool.Count;
				for (int a=0; a<tpcount; a++)
				{
					CCachedThread ct = m_ThreadPool.Dequeue() as CCachedThread;
					if (ct != cachedthread)
					{
						m_ThreadPool.Enqueue(ct);
					}
				}
				tpcount = m_AllThreads.Count;
				for (int a=0; a<tpcount; a++)
				{
					CCachedThread ct = m_AllThreads.Dequeue() as CCachedThread;
					if (ct != cachedthread)
					{
						m_AllThreads.Enqueue(ct);
					}
				}

			}

			if (pprio != ThreadPriority.Highest)
			{
				Thread.CurrentThread.Priority = pprio;
			}

			cachedthread.IsRemoved = true;
			cachedthread.Exit = true;
		}

		/// <summary>
		/// Same rotation as RemoveThread but over m_AllThreads only, for a set keyed by
		/// GetHashCode; the caller has already taken these workers out of m_ThreadPool and holds
		/// the pool lock.
		/// </summary>
		static void RemoveThreads(Hashtable toremove)
		{
			int count = m_AllThreads.Count;
			for (int a=0; a<count; a++)
			{
				CCachedThread ct = m_AllThreads.Dequeue() as CCachedThread;

				if (!toremove.Contains(ct.GetHashCode()))
				{
					m_AllThreads.Enqueue(ct);
				}
				else
				{
					ct.IsRemoved = true;
					ct.Exit = true;
				}
			}
		}

		/// <summary>
		/// Returns the Thread now running the job, or null when no worker could be had and the job
		/// was queued in m_Orders for CheckOrders or a finishing worker to pick up. Priority
		/// Highest makes the job eligible for the high limit.
		/// </summary>
		public static Thread StartThread(CThreadStartInfo startinfo)
		{
			bool highpribool = (startinfo.Priority == ThreadPriority.Highest);

			CCachedThread cachedthread = PopThread(highpribool);
			if (cachedthread != null)
			{
				cachedthread.Invoke(startinfo);
				return cachedthread.ObjectThread;
			}

			ThreadPriority pprio = Thread.CurrentThread.Priority;
			if (pprio != ThreadPriority.Highest)
			{
				Thread.CurrentThread.Priority = ThreadPriority.Highest;
			}

			lock(m_Orders.SyncRoot)
			{
				// Past 1,000,000 waiting orders a new job is not queued, yet the caller still gets
				// null just as for a queued job.
				if (m_Orders.Count < 1000000)
					m_Orders.Enqueue(startinfo);
			}

			if (pprio != ThreadPriority.Highest)
			{
				Thread.CurrentThread.Priority = pprio;
			}

			// When watching is on, a failed acquire dumps the watcher map, at most once per
			// minute.
			if (m_WatchForThreads)
				WatchExecLog();

			return null;
		}

		/// <summary>
		/// Runs at most LimitCount jobs of one LimitName at a time; others wait in that section's
		/// own queue, and a job without a name or with LimitCount 0 goes straight to StartThread. A
		/// slot is reserved by incrementing before the check and given back on failure, so
		/// concurrent callers cannot both pass a full section. Example: LimitCount 2 with 2
		/// running: the count goes to 3, exceeds 2, drops back to 2 and the job is queued.
		/// </summary>
		public static Thread StartThreadLimited(CThreadStartInfo startinfo)
		{
			if (!startinfo.CheckIsLimitedSection())
			{
				return StartThread(startinfo);
			}

			// Marks the job so the worker that runs it releases the section slot when done.
			startinfo.SetLimitedSection();

			CLimitSection section = m_LimitSections[startinfo.LimitName] as CLimitSection;
			
			// Double-checked creation: the second lookup under the lock keeps two callers from
			// installing different sections for one name; the first job's LimitCount fixes the
			// section's limit.
			if (section == null)
			{
				lock(m_LimitSections.SyncRoot)
				{
					section = m_LimitSections[startinfo.LimitName] as CLimitSection;
					if (section == null)
					{
						section = new CLimitSection();
						section.Name		= startinfo.LimitName;
						section.LimitCount	= startinfo.LimitCount;
						m_LimitSections[startinfo.LimitName] = section;
					}
				}
			}

			int seccount = section.IncrementCurrentCount();

			if (seccount <= section.LimitCount)
			{
				return StartThread(startinfo);
			}

			if (section.CheckLogTimeout())
			{
				LogServer.WatcherLog.Write("ResourceCounter", String.Format("Detected section limit on '{0}'. Active:{1}, Queued:{2}, Performed:{3}", 
					section.Name, section.CurrentCount, section.SectionQueue.Count, section.PerformedCount));
			}

			section.DecrementCurrentCount();
			

			lock(section.SectionQueue.SyncRoot)
			{
				section.SectionQueue.Enqueue(startinfo);
			}

			// Starts queued section jobs while slots are free; the loop stops once no slot is
			// free, the queue is empty, or a job was only queued in m_Orders, since each of those
			// returns null.
			while (CheckSectionQueue(section)!=null)
			{
				// trying
			}

			return null;
		}

		/// <summary>
		/// Starts the oldest queued job of the section if a slot is free, reserving the slot first
		/// and giving it back when the limit is reached or another thread emptied the queue. The
		/// slot stays taken when StartThread queues the job in m_Orders and is freed by the worker
		/// that finally runs it.
		/// </summary>
		static Thread CheckSectionQueue(CLimitSection section)
		{

			if (section.SectionQueue.Count == 0)
			{
				return null;
			}
			
			int seccount = section.IncrementCurrentCount();

			if (seccount>section.LimitCount)
			{
				section.DecrementCurrentCount();

				return null;
			}
		
			CThreadStartInfo startinfo = null;
			lock(section.SectionQueue.SyncRoot)
			{
				if (section.SectionQueue.Count>0)
				{
					startinfo = section.SectionQueue.Dequeue() as CThreadStartInfo;
				}
			}

			if (startinfo == null)
			{
				section.DecrementCurrentCount();
				return null;
			}
			else
			{
				return StartThread(startinfo);
			}
		}

		/// <summary>
		/// Wraps the handler and its object[] argument in a start info; the two overloads below do
		/// the same for their delegate kinds.
		/// </summary>
		public static Thread StartThread(CommonHandler invoker, object[] param)
		{
			CThreadStartInfo startinfo = new CThreadStartInfo();
			startinfo.InvokerAlternative = invoker;
			startinfo.InvokerParam = param;

			return StartThread(startinfo);
		}
		public static Thread StartThread(ThreadStart invoker)
		{
			CThreadStartInfo startinfo = new CThreadStartInfo();
			startinfo.Invoker = invoker;

			return StartThread(startinfo);
		}
		public static Thread StartThread(Delegate invoker, object[] param)
		{
			CThreadStartInfo startinfo = new CThreadStartInfo();
			startinfo.InvokerDelegate = invoker;
			startinfo.InvokerParam = param;

			return StartThread(startinfo);
		}

		/// <summary>
		/// Returns the pooled Thread, or null if queued, when CachedAsyncInvocation is on;
		/// otherwise the IAsyncResult of an asynchronous delegate call to AsyncInvoke.
		/// </summary>
		public static object BeginInvoke(Delegate invoker, object[] param)
		{
			if (m_UseCachedInvocation)
			{
				return StartThread(invoker, param);
			}
			else
			{
				CommonHandler ch = new CommonHandler(AsyncInvoke);
				object[] fp = new object [] {invoker, param};
				return ch.BeginInvoke(fp, null, null);
			}
		}

		/// <summary>
		/// Expects param as built by BeginInvoke: the delegate first, its argument array second.
		/// </summary>
		private static void AsyncInvoke(object[] param)
		{
			Delegate dlg = (Delegate)param[0];
			object[] invoparam = param[1] as object[];

			dlg.DynamicInvoke(invoparam);
		}


		/// <summary>
		/// Arguments may come in either order; SetThreadLimit(50, 20) sets low to 20 and high to
		/// 50.
		/// </summary>
		public static void SetThreadLimit(int lowmax, int highmax)
		{
            c_LimitThreadMaxLow = Math.Min(lowmax, highmax);
			c_LimitThreadMaxHigh= Math.Max(lowmax, highmax);
		}

		/// <summary>
		/// Records for this worker's thread id the declaring type and method of the job's delegate
		/// plus the start time; a job with no invoker leaves no entry.
		/// </summary>
		static void WatchExecBegin(int threadid, CThreadStartInfo startinfo)
		{
			Delegate idel = null;
			switch (startinfo.InvokerType)
			{
				case CThreadStartInfo.EInvokerType.ThreadStart:
					idel = startinfo.Invoker;
					break;
				case CThreadStartInfo.EInvokerType.CommonHandler:
					idel = startinfo.InvokerAlternative;
					break;
				case CThreadStartInfo.EInvokerType.Delegate:
					idel = startinfo.InvokerDelegate;
					break;
			}

			if (idel == null)
			{
				return;
			}

			DateTime dt = DateTime.Now;
			string val = String.Format("{0}::{1} at {2}", idel.Method.DeclaringType.ToString(), idel.Method.ToString(), dt.ToString("HH:mm:ss.fff"));

			m_WatcherHash[threadid] = val;
		}

		static void WatchExecEnd(int threadid)
		{
			m_WatcherHash.Remove(threadid);	
		}

		/// <summary>
		/// Rate-limited to once per 60 s by the tick check under the lock; unsigned subtraction
		/// keeps the gap right across TickCount wrap. Entries are copied to an array before
		/// formatting, and any failure is written to the general log.
		/// </summary>
		static void WatchExecLog()
		{
			try
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(m_WatchLogTickLockObj, ref lockTaken);

					uint ctick = (uint)Environment.TickCount;
					uint diff = ctick - m_WatchLastLogTick;
					if (diff < 60000)
					{
						return;
					}
					m_WatchLastLogTick = ctick;
				}
				finally
				{
					if (lockTaken)
						Monitor.Exit(m_WatchLogTickLockObj);
				}

				DictionaryEntry[] entries = new DictionaryEntry[m_WatcherHash.Count];
				m_WatcherHash.CopyTo(entries, 0);

				StringBuilder sb = new StringBuilder();
				for (int a=0; a<entries.Length; a++)
				{
					int threadid	= (int)entries[a].Key;
					string invister	= (string)entries[a].Value;
					sb.Append(String.Format("\t{0}\t{1}\r\n", threadid, invister));
				}
				LogServer.WatcherLog.Write("ResourceCounter", String.Format("Detected thread acquire limit. Viewed {0}/{1}. Current map is:\r\n{2}", 
					m_WatcherHash.Count, entries.Length, sb.ToString()));

			}
			catch (Exception exc)
			{
				LogServer.Log.Write(exc.ToString());
			}
		}

		/// <summary>
		/// Run by the timer. First hands queued orders to workers available under the usual
		/// low-limit rules. If orders remain, the oldest gets a worker under the high limit, but
		/// only when it has waited at least 300 ms and at least 400 ms have passed since
		/// m_LastOrderTick; at most one such order moves per run.
		/// </summary>
		static void CheckOrders()
		{
			if (m_Orders.Count == 0)
			{
				return;
			}

			ThreadPriority pprio = Thread.CurrentThread.Priority;
			if (pprio != ThreadPriority.Highest)
			{
				Thread.CurrentThread.Priority = ThreadPriority.Highest;
			}

			try
			{
				
				while (m_Orders.Count>0)
				{
					CCachedThread cachedthread = PopThread();
					if (cachedthread == null)
					{
						break;
					}
					// reuselow false makes PushThread hand over an order without its own low-limit
					// test, since PopThread has already applied the limits.
					PushThread(cachedthread, false);
				}

				if (m_Orders.Count>0)
				{
					/// Select order for inpool...
					/// Waiting time > 400ms
					/// Uptime	  > 300ms
					uint delta	= (uint)Environment.TickCount - m_LastOrderTick;
					if (delta < 400)
					{
						return;
					}

					CThreadStartInfo peekeo = null;
					lock(m_Orders.SyncRoot)
					{
						if (m_Orders.Count>0)
						{
							peekeo = m_Orders.Peek() as CThreadStartInfo;
						}
					}
					if (peekeo == null)
					{
						return;
					}
					// OrderTick is taken when the start info is constructed, so this is the job's
					// whole age, including time before StartThread.
					delta = (uint)Environment.TickCount - peekeo.OrderTick;
					if (delta < 300)
					{
						return;
					}

					CCachedThread cachedthread = PopThreadLimit();
					if (cachedthread == null)
					{
						return;
					}

					PushThread(cachedthread, false);
				}
			}
			finally
			{
				if (pprio != ThreadPriority.Highest)
				{
					Thread.CurrentThread.Priority = pprio;
				}
			}
		}

		/// <summary>
		/// Serializes creation and keeps starts at least 15 ms apart: if the previous call was 10
		/// ms ago it first waits up to 5 ms on m_StopEvent. Raises c_Threads, which
		/// DisposeThreadSimple lowers.
		/// </summary>
		public static Thread CreateThread(ThreadStart start)
		{
			lock(m_ThreadCreateLock)
			{
				uint idel = (uint)Environment.TickCount - m_LastThreadStartedTick;
				if (idel<15)
				{
					lanvaria.Objects.Static.ApiEvent.WaitForEventCtrl(m_StopEvent, 15-(int)idel);
				}
				m_LastThreadStartedTick = (uint)Environment.TickCount;

				Thread result = new Thread(start);
				Interlocked.Increment(ref c_Threads);

				return result;
			}
		}

		/// <summary>
		/// Counts the thread without pacing; CCachedThread uses this for its workers.
		/// </summary>
		public static Thread CreateThreadSimple(ThreadStart start)
		{
			Thread result = new Thread(start);
			Interlocked.Increment(ref c_Threads);

			return result;
		}

		/// <summary>
		/// Leaves c_Threads unchanged.
		/// </summary>
		public static void DisposeThread(Thread t)
		{
		}

		public static void DisposeThreadSimple(Thread t)
		{
			Interlocked.Decrement(ref c_Threads);
		}

		/// <summary>
		/// c_Invokers changes only through this pair; the Thread argument is not used.
		/// </summary>
		public static void IncrementInvokerThreads(Thread t)
		{
			Interlocked.Increment(ref c_Invokers);
		}
		public static void DecrementInvokerThreads(Thread t)
		{
			Interlocked.Decrement(ref c_Invokers);
		}
		#endregion

		#region Thread stack trace
		/// <summary>
		/// True when any bit of check is set in state; a zero-valued flag such as Running therefore
		/// never matches.
		/// </summary>
		public static bool CheckThreadState(ThreadState state, ThreadState check)
		{
			return ((state & check) > 0);
		}
		/// <summary>
		/// Suspends another live thread that is not already suspended, builds a text of its state
		/// at start and now plus one line per stack frame, and resumes it in finally only if this
		/// call suspended it. On any exception it logs and returns an empty string.
		/// </summary>
		public static string GetThreadStackTrace(Thread thread)
		{
			bool isthrmarkedsuspend = false;
			try
			{
				ThreadState was		= thread.ThreadState;

				if (thread != Thread.CurrentThread && thread.IsAlive 
					&& !CheckThreadState(thread.ThreadState, ThreadState.Suspended)
					&& !CheckThreadState(thread.ThreadState, ThreadState.SuspendRequested))
				{
					thread.Suspend();
					isthrmarkedsuspend = true;
				}

				StringBuilder strb = new StringBuilder();
				strb.Append(String.Format("\n\tThreadState at start: {0}", was));
				strb.Append(String.Format("\n\tThreadState now: {0}", thread.ThreadState));


				StackTrace stack = new StackTrace(thread, true);
				for (int a=0; a<stack.FrameCount; a++)
				{
					StackFrame frame	= stack.GetFrame(a);
					MethodBase meth		= frame.GetMethod();

					strb.Append(String.Format("\n\tat {0}.{1} in {2}:{3}", 
						meth.DeclaringType.FullName, meth.Name,
						frame.GetFileName(),
						frame.GetFileLineNumber()));
				}
				
				return strb.ToString();
			}
			catch (Exception exc)
			{ 
				LogServer.Log.Write(exc.ToString());
				return "";
			}
			finally
			{
				try
				{
					if (thread != Thread.CurrentThread && thread.IsAlive)
					{
						if (isthrmarkedsuspend)
						{
							bool resumedOK = false;
							// An exact Suspended or SuspendRequested state is matched first;
							// combined states such as Suspended with WaitSleepJoin fall to the bit
							// test in default. A thread still not resumed is logged with its
							// state.
							switch (thread.ThreadState)
							{
								case ThreadState.SuspendRequested:
								case ThreadState.Suspended:
									thread.Resume();
									resumedOK = true;
									break;
								default:
									if (CheckThreadState(thread.ThreadState, ThreadState.Suspended)
										|| CheckThreadState(thread.ThreadState, ThreadState.SuspendRequested))
									{
										thread.Resume();
										resumedOK = true;
									}
									break;
							}

							if (!resumedOK)
							{
								LogServer.Log.Write(String.Format("non resumed: {0}", thread.ThreadState));
							}
						}
					}
				}
				catch (Exception exc)
				{ 
					LogServer.Log.Write(exc.ToString());
				}
			}
		}
		#endregion

		#region Dispose events
		/// <summary>
		/// With the cache on, reuses a returned event, forcing it to the requested state; null or
		/// unusable entries are logged and discarded and the loop tries the next. When the cache is
		/// empty a new event is made and also recorded in m_WHList. Every path raises c_Events.
		/// </summary>
		public static ManualResetEvent CreateEvent(bool initialstate)
		{
			ManualResetEvent handle = null;

			/// Get from cache
			if (m_UseEventCache)
			{
				lock(m_LockObjectEvent)
				{
					while (handle == null)
					{
						if (m_MREUnusedList.Count > 0)
						{
							handle = m_MREUnusedList.Dequeue() as ManualResetEvent;
							
							if (handle == null)
							{
								LogServer.Log.Write("ResourceCounter", "Found null mre in hash");
							}
							else
							{
								try
								{
									if (initialstate)
									{
										handle.Set();
									}
									else
									{
										handle.Reset();
									}

									break;
								}
								catch(ObjectDisposedException)
								{
									LogServer.Log.Write("ResourceCounter", "Found disposed mre in hash");
								}
								catch (Exception exc)
								{
									LogServer.Log.Write("ResourceCounter", String.Format("Found error mre in hash ({0})", exc.Message));
								}
							}
						}
						else
						{
							handle = new ManualResetEvent(initialstate);
							m_WHList.Enqueue(handle);

							break;
						}
					}
				}
			}
			/// Create new
			else
			{
				handle = new ManualResetEvent(initialstate);
			}

			Interlocked.Increment(ref c_Events);

			return handle;
		}

		/// <summary>
		/// Same as CreateEvent for AutoResetEvent, drawing on m_AREUnusedList.
		/// </summary>
		public static AutoResetEvent CreateAutoEvent(bool initialstate)
		{
			AutoResetEvent handle = null;

			/// Get from cache
			if (m_UseEventCache)
			{
				lock(m_LockObjectEvent)
				{
					while (handle == null)
					{
						if (m_AREUnusedList.Count > 0)
						{
							handle = m_AREUnusedList.Dequeue() as AutoResetEvent;
							
							if (handle == null)
							{
								LogServer.Log.Write("ResourceCounter", "Found null are in hash");
							}
							else
							{
								try
								{
									if (initialstate)
									{
										handle.Set();
									}
									else
									{
										handle.Reset();
									}

									break;
								}
								catch(ObjectDisposedException)
								{
									LogServer.Log.Write("ResourceCounter", "Found disposed are in hash");
								}
								catch (Exception exc)
								{
									LogServer.Log.Write("ResourceCounter", String.Format("Found error are in hash ({0})", exc.Message));
								}
							}
						}
						else
						{
							handle = new AutoResetEvent(initialstate);
							m_WHList.Enqueue(handle);

							break;
						}
					}
				}
			}
			/// Create new
			else
			{
				handle = new AutoResetEvent(initialstate);
			}

			Interlocked.Increment(ref c_Events);

			return handle;
		}

		/// <summary>
		/// Always closes the handle, bypassing the cache, and nulls the caller's variable; a null
		/// argument counts in c_Errors.
		/// </summary>
		public static void DisposeEventWOHash(ref ManualResetEvent wh)
		{
			if (wh != null)
			{
				wh.Close();
				wh = null;

				Interlocked.Decrement(ref c_Events);
			}
			else
			{
				Interlocked.Increment(ref c_Errors);
			}
		}

		/// <summary>
		/// Returns the event to the cache or closes it, and nulls the caller's variable through the
		/// ref. A cached event is left set, which releases its waiters; CreateEvent sets or resets
		/// it to the requested state on reuse.
		/// </summary>
		public static void DisposeEvent(ref ManualResetEvent wh)
		{
			if (wh == null)
			{
				Interlocked.Increment(ref c_Errors);

				return;
			}

			lanvaria.Objects.Utils.GetWaitHandle(wh);
			
			/// Put into cache
			if (m_UseEventCache)
			{
				ManualResetEvent h = wh;

				wh.Set();
				wh = null;

				lock(m_LockObjectEvent)
				{
					m_MREUnusedList.Enqueue(h);
				}
			}
			/// Dispose
			else
			{
				wh.Close();
				wh = null;
			}

			Interlocked.Decrement(ref c_Events);
		}

		/// <summary>
		/// Same as the ManualResetEvent overload, caching into m_AREUnusedList.
		/// </summary>
		public static void DisposeEvent(ref AutoResetEvent wh)
		{
			if (wh == null)
			{
				Interlocked.Increment(ref c_Errors);

				return;
			}

			/// Put into cache
			if (m_UseEventCache)
			{
				AutoResetEvent h = wh;

				wh.Set();
				wh = null;

				lock(m_LockObjectEvent)
				{
					m_AREUnusedList.Enqueue(h);
				}
			}
			/// Dispose
			else
			{
				wh.Close();
				wh = null;
			}

			Interlocked.Decrement(ref c_Events);
		}
		#endregion

		#region Timer
        public static System.Timers.Timer CreateTimer()
        {
            return CreateTimer(0);
        }

        /// <summary>
        /// An interval of zero or less uses the Timer default constructor. Every timer made here
        /// raises c_Timers and is released through DisposeTimer.
        /// </summary>
        public static System.Timers.Timer CreateTimer(double interval)
        {
            System.Timers.Timer timer = null;

            if (interval > 0)
                timer = new System.Timers.Timer(interval);
            else
                timer = new System.Timers.Timer();

            Interlocked.Increment(ref c_Timers);

            return timer;
        }

        /// <summary>
        /// Stops and releases the timer, nulls the caller's variable and lowers c_Timers; passing
        /// null counts in c_Errors instead.
        /// </summary>
        public static void DisposeTimer(ref System.Timers.Timer timer)
        {
			if (timer != null)
			{
				timer.Stop();
				timer.Close();
				timer.Dispose();
				timer = null;

				Interlocked.Decrement(ref c_Timers);
			}
			else
			{
				Interlocked.Increment(ref c_Errors);
			}
        }
        #endregion

		#region Class CCachedThread : Cached thread
		/// <summary>
		/// Cached Thread for ResourceCounter
		/// </summary>
		class CCachedThread
		{
			#region Fields
			/// <summary>
			/// Signalled by Invoke to start a job and by setting Exit to end the loop; reset by the
			/// worker before it offers itself back through PushThread.
			/// </summary>
			ManualResetEvent	resetEvent;
			/// <summary>
			/// Job for the next run; written by Invoke before the event is set and cleared by the
			/// worker after the job.
			/// </summary>
			volatile CThreadStartInfo	startInfo;
			Thread				objectThread;
			int					threadId;
			/// <summary>
			/// Tick when the worker was last pooled in free mode 2.
			/// </summary>
			uint				lastUsageTick;

			volatile bool		m_Exit		= false;
			volatile bool		m_IsRemoved	= false;

			/// <summary>
			/// Shared counter numbering workers in their thread names.
			/// </summary>
			static int			m_CachedCounter = 0;		
			#endregion

			#region Properties
			public Thread ObjectThread
			{
				get	{ return objectThread; }
			}
			public int ThreadId
			{
				get	{ return threadId; }
			}
			public uint LastUsageTick
			{
				set	{ lastUsageTick = value; }
				get	{ return lastUsageTick; }
			}
			public bool Exit
			{
				// Setting true also signals the event so a worker blocked in WaitOne wakes, sees
				// m_Exit and returns.
				set	{ m_Exit = value; if (value){resetEvent.Set();} }
				get	{ return m_Exit; }
			}
			public bool IsRemoved
			{
				set	{ m_IsRemoved = value; }
				get	{ return m_IsRemoved; }
			}
			#endregion

			#region Constructor & destructor
			/// <summary>
			/// Creates the worker's event and a background thread that starts at once and blocks in
			/// ThreadPoolFunc until the first Invoke.
			/// </summary>
			public CCachedThread()
			{
				// create reset event
				resetEvent		= ResourceCounter.CreateEvent(false);
				objectThread	= ResourceCounter.CreateThreadSimple(new ThreadStart(ThreadPoolFunc));
				objectThread.IsBackground = true;
				objectThread.Start();
			}


			/// <summary>
			/// Releases the event and the thread count only if ThreadPoolFunc's exit path has not
			/// already nulled these fields.
			/// </summary>
			~CCachedThread()
			{
				/// Finishing resetEvent
				if (resetEvent != null)
					ResourceCounter.DisposeEvent(ref resetEvent);

				/// Stop objectThread
				if (objectThread != null)
					ResourceCounter.DisposeThreadSimple(objectThread);
			}
			#endregion

			#region Methods
			/// <summary>
			/// Priority comes from the job and is put back to Normal after it; the job is stored
			/// before the event is set so the woken worker finds it.
			/// </summary>
			public void Invoke(CThreadStartInfo startinfo)
            {
                objectThread.IsBackground = true;
                objectThread.Priority = startinfo.Priority;
                startInfo                 = startinfo;

                /// Run function
                resetEvent.Set();
            }

            /// <summary>
            /// CCachedThread Thread function
            /// </summary>
            void ThreadPoolFunc()
			{
				// Worker loop: wait, run the job by its invoker type, release a limited-section
				// slot, clear state, then go back through PushThread, which may hand it the next
				// order at once. Leaves the loop once Exit is set.
				try
				{
					int	cthrpoolcount	= Interlocked.Increment(ref m_CachedCounter);
					objectThread.Name	= String.Format("poolThread #{0}({1})", cthrpoolcount, Utils.GetCurrentThreadId());
					threadId			= Utils.GetCurrentThreadId();

					while(!m_Exit)
					{
                        /// Waiting
                        resetEvent.WaitOne();
                        // Exit was set while the worker waited, by RemoveThread or RemoveThreads;
                        // returning runs the finally cleanup.
                        if (m_Exit)
                        {
                            return;
                        }

                        /// Start process
						if (startInfo==null)
						{
							if (ResourceCounter.m_ServiceDebug)
							{
								LogServer.ServiceLog.Write("pThr", "==> Start error. null param.");
							}
							LogServer.Log.Write("Error starting cached thread. null param");
						}
						else
						{
							// Start and finish lines are logged only in debug mode, and only for
							// jobs that ask for it or when LogEveryCachedThreadStart is on.
							bool log = (startInfo.Log || m_LogEveryThread) && ResourceCounter.m_ServiceDebug;
							string startn = "";
							if (log)
							{
								switch (startInfo.InvokerType)
								{
									case CThreadStartInfo.EInvokerType.ThreadStart:
										startn=String.Format("[{0}:{1}] {2}->{3}()", startInfo.ModuleLogPoint, startInfo.Name,
											startInfo.Invoker.Method.DeclaringType, 
											startInfo.Invoker.Method.Name);
										break;
									case CThreadStartInfo.EInvokerType.CommonHandler:
										startn=String.Format("[{0}:{1}] {2}->{3}()", startInfo.ModuleLogPoint, startInfo.Name,
											startInfo.InvokerAlternative.Method.DeclaringType, 
											startInfo.InvokerAlternative.Method.Name);
										break;
									case CThreadStartInfo.EInvokerType.Delegate:
										startn=String.Format("[{0}:{1}] {2}->{3}()", startInfo.ModuleLogPoint, startInfo.Name,
											startInfo.InvokerDelegate.Method.DeclaringType, 
											startInfo.InvokerDelegate.Method.Name);
										break;
								}
							}

							if (ResourceCounter.m_WatchForThreads)
							{
								ResourceCounter.WatchExecBegin(threadId, startInfo);
							}

							bool invoked = false;
                            bool exctd = false;

							try
							{
                                if (ResourceCounter.m_ServiceDebug)
								{
                                    if (log)
									{
										LogServer.ServiceLog.Write("pThr", "==> Started " + startn);
									}
								}

								// A job whose invoker type is None runs nothing here.
								switch (startInfo.InvokerType)
								{
									case CThreadStartInfo.EInvokerType.ThreadStart:
										startInfo.Invoker();
										break;
									case CThreadStartInfo.EInvokerType.CommonHandler:
										startInfo.InvokerAlternative(startInfo.InvokerParam);
										break;
									case CThreadStartInfo.EInvokerType.Delegate:
										startInfo.InvokerDelegate.DynamicInvoke(startInfo.InvokerParam);
										break;
								}

                                if (ResourceCounter.m_ServiceDebug)
								{
                                    if (log)
									{
										LogServer.ServiceLog.Write("pThr", "<== Finished");
									}
								}
							}
							catch (ThreadAbortException)
							{
                                if (ResourceCounter.m_ServiceDebug)
								{
                                    if (log)
									{
										LogServer.ServiceLog.Write("pThr", "<== Aborted");
									}
								}

								// ResetAbort cancels the abort so the worker survives and stays in
								// the pool.
								Thread.ResetAbort();
                                invoked = true;

								/// Force unlock all readers/writers
								if (ResourceCounter.m_rwlock != null)
								{
									// If the registered lock reports a reader or writer lock held
									// after the aborted job, it is released so the job does not
									// leave it taken.
									if (ResourceCounter.m_rwlock.IsReaderLockHeld || ResourceCounter.m_rwlock.IsWriterLockHeld)
									{
										LogServer.Log.Write("pThr", String.Format("RWLOCK was not released!!! {0}, {1}", startn, invoked?"abort":exctd?"exception":"finish"));
										ResourceCounter.m_rwlock.ReleaseLock();
									}
								}
							}
                            catch (Exception exc) 
                            { 
                                LogServer.Log.Write("ThreadPool", exc.ToString());

								if (ResourceCounter.m_ServiceDebug)
								{
                                    if (log)
									{
										LogServer.ServiceLog.Write("pThr", "<== Excepted");
									}
								}
                                exctd = true;
                            }

							if (ResourceCounter.m_WatchForThreads)
							{
								ResourceCounter.WatchExecEnd(threadId);
							}
						}

						// Only jobs that went through StartThreadLimited free a section slot,
						// count as performed, and let one queued job of that section start.
						if (startInfo.IsLimitedSection())
						{
							CLimitSection section = m_LimitSections[startInfo.LimitName] as CLimitSection;
							if (section != null)
							{
								section.DecrementCurrentCount();
								section.IncrementPerformedCount();

								ResourceCounter.CheckSectionQueue(section);
							}
						}

						// clear start info
						startInfo = null;

						objectThread.Priority = ThreadPriority.Normal;
						// The event must be reset before PushThread: PushThread may call Invoke on
						// this worker straight away, and a reset after it would clear that signal
						// and lose the job.
						resetEvent.Reset();
						ResourceCounter.PushThread(this);
					}
				}
				catch (ThreadAbortException) 
                {
				}
				catch (Exception exc) 
				{
					LogServer.Log.Write("CacheThread error.", exc.ToString());
				}
				finally
				{
					// Runs however the loop ends: lowers c_Threads, takes the worker out of both
					// lists and returns its event to the cache or closes it.
					ResourceCounter.DisposeThreadSimple(Thread.CurrentThread);
					objectThread = null;
					ResourceCounter.RemoveThread(this);
					ResourceCounter.DisposeEvent(ref resetEvent);
					resetEvent = null;

					// In mode 0 workers otherwise never leave, so an exit is logged.
					if (ResourceCounter.m_CachedThreadFreeMode == 0)
					{
						LogServer.Log.Write("CacheThread has exited");
					}
				}
			}
			#endregion
		}
		#endregion

		#region Class CLimitSection : Section Limit
		/// <summary>
		/// Per-name state for StartThreadLimited: the slot counter, the waiting jobs and a count of
		/// completed jobs.
		/// </summary>
		class CLimitSection
		{
			public CLimitSection()
			{}
			public string Name = "";
			/// <summary>
			/// Taken from the first job that created the section.
			/// </summary>
			public int LimitCount;
			public int LimitHighestCount = 5;

			/// Sync current count
			int m_CurrentCount = 0;
			public int CurrentCount
			{
				get {return m_CurrentCount;}
			}

			/// <summary>
			/// Used as a slot reservation: callers increment, compare the result with LimitCount
			/// and decrement when they cannot proceed.
			/// </summary>
			public int IncrementCurrentCount()
			{
				return Interlocked.Increment(ref m_CurrentCount);
			}

			public int DecrementCurrentCount()
			{
				return Interlocked.Decrement(ref m_CurrentCount);
			}

			/// Low(standart) orders queue);
			public Queue SectionQueue = new Queue();
			
			uint m_LastLogTick = 0;
			/// <summary>
			/// Returns true at most once per 30 s, recording the tick, so the section-limit warning
			/// is throttled.
			/// </summary>
			public bool CheckLogTimeout()
			{
				uint ctick = (uint)Environment.TickCount;
				if ((ctick - m_LastLogTick) > 30000)
				{
					m_LastLogTick = ctick;
					return true;
				}

				return false;
			}

			int m_PerformedCount = 0;
			public int PerformedCount
			{
				get	{ return m_PerformedCount; }
			}

			public void IncrementPerformedCount()
			{
				Interlocked.Increment(ref m_PerformedCount);
			}
		}
		#endregion

		#region Members

		/// <summary>
		/// Counters raised by the Create methods and lowered by the matching Dispose methods,
		/// changed with Interlocked.
		/// </summary>
		static int c_Threads = 0;
		static int c_Invokers = 0;
		static int c_Events = 0;
		static int c_Timers = 0;
		/// <summary>
		/// Counts dispose calls that received null.
		/// </summary>
		static int c_Errors = 0;
		/// <summary>
		/// Idle workers, oldest first; locked through its SyncRoot, which in this class also guards
		/// m_AllThreads.
		/// </summary>
		static Queue m_ThreadPool	= new Queue();
		static RWLockManager m_rwlock	= null;
		/// <summary>
		/// Every worker created under limits, busy or idle; the busy count is m_AllThreads.Count
		/// minus m_ThreadPool.Count.
		/// </summary>
		static Queue m_AllThreads	= new Queue();
		/// <summary>
		/// Defaults of one million leave the pool practically unbounded until SetThreadLimit is
		/// called.
		/// </summary>
		static int c_LimitThreadMaxLow	= 1000000;
		static int c_LimitThreadMaxHigh	= 1000000;
		static bool b_NoLimit			= false;

		/// <summary>
		/// Jobs that found no worker, oldest first, capped at one million by StartThread.
		/// </summary>
		static Queue m_Orders		= new Queue();
		static uint m_LastOrderTick	= 0;
		static volatile bool m_LogEveryThread;
		static volatile bool m_WatchForThreads;
		static volatile int m_CachedThreadFreeMode;

		static volatile bool m_UseCachedInvocation;


		#region Member limit sections
		/// <summary>
		/// Sections by LimitName, created under its SyncRoot by StartThreadLimited.
		/// </summary>
		static Hashtable m_LimitSections = new Hashtable();
		#endregion 

		#region Member thread create
		static uint		m_LastThreadStartedTick	= 0;
		static object	m_ThreadCreateLock		= new object();
		#endregion

		#region Resources
		// Timer
        static System.Timers.Timer m_Timer;
		

		// Event
		static ManualResetEvent		m_StopEvent;

		static bool m_UseEventCache;

		/// <summary>
		/// Returned events waiting for reuse when UseEventCache is on; m_WHList records each event
		/// the cache path creates.
		/// </summary>
		static Queue m_MREUnusedList= new Queue();
		static Queue m_AREUnusedList= new Queue();
		static Queue m_WHList		= new Queue();
		static object m_LockObjectEvent = new Object();
		#endregion

		#endregion

		#region Class CThreadStartInfo : All information for thread start
		/// <summary>
		/// Describes one job: which delegate to call and with what arguments, its thread priority,
		/// logging options and an optional named limit.
		/// </summary>
		public class CThreadStartInfo
		{
			#region enum EInvokerType
			public enum EInvokerType
			{
				None				= 0,

				ThreadStart			= 1,

				CommonHandler		= 2,

				Delegate			= 3,
			}
			#endregion

			#region Private
			private bool					m_Log		= false;
            private string				m_ModuleLogPoint = "";
            private string				m_Name			= "";
			private ThreadPriority		m_Priority		= ThreadPriority.Normal;

			private EInvokerType		m_InvokerType	= EInvokerType.None;
			private ThreadStart			m_Invoker		= null;
			private CommonHandler		m_InvokerAlternative	= null;
			private Delegate			m_InvokerDelegate	= null;
			private object[]			m_InvokerParam	= null;
			/// <summary>
			/// Set at construction; CheckOrders measures a queued job's wait from this tick.
			/// </summary>
			private uint				m_OrderTick		= (uint)Environment.TickCount;

			private string				m_LimitName		= "";
			private int					m_LimitCount	= 0;

			private bool				m_IsLimitedSection	= false;
			#endregion

			#region Public properties
			public bool Log
			{
				set	{m_Log = value;}
				get {return m_Log;}
			}
			public string ModuleLogPoint
			{
				// Setting a module log point also turns logging on for the job.
				set	{m_ModuleLogPoint = value;m_Log=true;}
				get {return m_ModuleLogPoint;}
			}
			public string Name
			{
				set	{m_Name = value;}
				get {return m_Name;}
			}
			public ThreadPriority Priority
			{
				set	{m_Priority = value;}
				get {return m_Priority;}
			}
			public uint OrderTick
			{
				get	{return m_OrderTick;}
			}

			public EInvokerType InvokerType
			{
				get {return m_InvokerType;}
			}
			public ThreadStart Invoker
			{
				// Assigning non-null makes this the job's invoker type; assigning null clears the
				// type only if it was this one. With several invokers set, the last non-null
				// assignment decides what runs; the two setters below behave the same way.
				set {m_Invoker = value;if (value != null){m_InvokerType=EInvokerType.ThreadStart;} else {if (m_InvokerType==EInvokerType.ThreadStart){m_InvokerType=EInvokerType.None;}}}
				get {return m_Invoker;}
			}

			public CommonHandler InvokerAlternative
			{
				set {m_InvokerAlternative = value;if (value != null){m_InvokerType=EInvokerType.CommonHandler;} else {if (m_InvokerType==EInvokerType.CommonHandler){m_InvokerType=EInvokerType.None;}}}
				get {return m_InvokerAlternative;}
			}

			public Delegate InvokerDelegate
			{
				set {m_InvokerDelegate = value;if (value != null){m_InvokerType=EInvokerType.Delegate;} else {if (m_InvokerType==EInvokerType.Delegate){m_InvokerType=EInvokerType.None;}}}
				get {return m_InvokerDelegate;}
			}

			public object[] InvokerParam
			{
				set {m_InvokerParam = value;}
				get {return m_InvokerParam;}
			}

			
			public string LimitName
			{
				set {m_LimitName = value;}
				get {return m_LimitName;}
			}
			public int LimitCount
			{
				set {m_LimitCount = value;}
				get {return m_LimitCount;}
			}
			#endregion

			#region Constructor
			public CThreadStartInfo()
			{
			}
			#endregion

			#region Methods
			/// <summary>
			/// A job is limited only with a non-empty name and a nonzero count.
			/// </summary>
			internal bool CheckIsLimitedSection()
			{
				return (m_LimitName != String.Empty && m_LimitCount != 0);
			}

			/// <summary>
			/// True only after StartThreadLimited marked the job; decides whether the finishing
			/// worker releases a section slot.
			/// </summary>
			internal bool IsLimitedSection()
			{
				return m_IsLimitedSection;
			}

			internal void SetLimitedSection()
			{
				m_IsLimitedSection = true;
			}
			#endregion
		}
		#endregion
	}
}
