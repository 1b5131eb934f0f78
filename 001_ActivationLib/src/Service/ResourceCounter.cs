/*
 * Runs queued work on a custom pool of background threads and counts the threads, events and
 * timers created through its factory methods. A caller fills a CThreadStartInfo and passes it to
 * StartThread or StartThreadLimited. PopThread then reuses an idle CCachedThread or creates one
 * while under the thread limits; otherwise the item waits in the order queue. Each cached thread
 * blocks on its event, runs the assigned delegate, releases any named-section slot and returns
 * itself through PushThread, which may hand it the next waiting order at once. A 500 ms timer
 * started by the single static instance reports counters, drains waiting orders and, in free mode
 * 2, retires threads idle for over a second.
 */
using System;
using System.Collections;
using System.Threading;
using System.Timers;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using ActivationLib.Classes;
using ActivationLib.LogServer;
using ActivationLib.Objects;
using ActivationLib.Objects.Static;
using Timer = System.Timers.Timer;
using ThreadState = System.Threading.ThreadState;

namespace ActivationLib.Service
{
	//
	//	Класс отвечает за подсчет и группировку различных ресурсов
	//	в частности, кэширует системные ресурсы для увеличения производительности
	//	
	internal class ResourceCounter
	{
		#region static fields

		/// <summary>
		/// This initializer runs before every textually later static initializer and calls Init
		/// from the constructor. Fields that Init sets (free mode, log and watch flags, event
		/// cache, cached invocation) therefore have no initializers. Giving one an initializer
		/// would overwrite the configured value after Init ran.
		/// </summary>
		private static ResourceCounter		m_RC = new ResourceCounter();
		/// <summary>
		/// Stopped at the start of each Timer_Elapsed and restarted in its finally, so ticks never
		/// overlap.
		/// </summary>
		private static Timer				m_Timer;
		/// <summary>
		/// Created in Init and used by CreateThread as the handle to wait on while spacing thread
		/// creations.
		/// </summary>
		private static ManualResetEvent		m_StopEvent;
		private static volatile bool		m_LogEveryThread;
		private static volatile bool		m_WatchForThreads;
		private static volatile uint		m_WatchLastLogTick = 0;
		private static object				m_WatchLogTickLockObj = new object();
		/// <summary>
		/// Maps a thread id to a text describing what that thread is running. Pool threads fill it
		/// only when WatchResourceThreads is on, and the timer marks its own thread. WatchExecLog
		/// dumps it, and PopThread reads it to name the caller that hit the limit.
		/// </summary>
		private static Hashtable			m_WatcherHash = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// 0 keeps finished threads idle in the queue, 1 ends each thread after one item, and 2
		/// keeps them but lets FreeUnusedThreads retire those idle for over 1000 ms.
		/// </summary>
		private static volatile int			m_CachedThreadFreeMode;

		//statics
		private static bool					m_ServiceDebug = true;

		//performance counters
		private static int					c_Threads = 0;
		/// <summary>
		/// Raw counters changed only through Interlocked by the create and dispose helpers below. A
		/// dispose call with a null argument increments c_Errors instead.
		/// </summary>
		private static int					c_Invokers = 0;
		private static int					c_Events = 0;
		private static int					c_Timers = 0;
		private static int					c_Errors = 0;

		//internal threads pool
		private static Queue				m_ThreadPool = new Queue();
		/// <summary>
		/// When set, a pool thread whose work was aborted releases this lock if the work left it
		/// held.
		/// </summary>
		private static RWLockManager		m_rwlock = null;

		//AllThreads queue
		private static Queue				m_AllThreads = new Queue();

		//limits
		private static int					c_LimitThreadMaxLow = 1000000;
		/// <summary>
		/// Limits used by the pop methods. Busy threads are counted as all threads minus idle ones,
		/// and normal requests stop at the low limit. Highest-priority requests and CheckOrders may
		/// go up to the high limit.
		/// </summary>
		private static int					c_LimitThreadMaxHigh = 1000000;
		private static bool					b_NoLimit = false;

		//
		//order queue
		//
		private static Queue				m_Orders = new Queue();
		/// <summary>
		/// Base tick for the 400 ms throttle in CheckOrders.
		/// </summary>
		private static uint					m_LastOrderTick = 0;

		//
		//
		//
		internal class CThreadStartInfo
		{
			#region private & protected

			//private
			private bool					m_Log;
			/// <summary>
			/// Prefix written in front of the debug log line. Setting it also turns Log on.
			/// </summary>
			private string					m_ModuleLogPoint = "";
			private string					m_Name = "";
			private ThreadPriority			m_Priority = ThreadPriority.Normal;
			/// <summary>
			/// Stamped when the info object is constructed. CheckOrders uses it to measure how long
			/// the head order has waited.
			/// </summary>
			private uint					m_OrderTick = (uint)Environment.TickCount;
			/// <summary>
			/// Tells the pool thread which of the three invoker fields to call. The last non-null
			/// invoker assigned decides it.
			/// </summary>
			private EInvokerType			m_InvokerType;
			private ThreadStart				m_Invoker;
			private CommonHandler			m_InvokerAlternative;
			private System.Delegate			m_InvokerDelegate;
			private object[]				m_InvokerParam;
			private string					m_LimitName = "";
			private int						m_LimitCount;
			/// <summary>
			/// Set by StartThreadLimited so that the pool thread releases the section slot after
			/// the work ends, even if the item passed through the order queue.
			/// </summary>
			private bool					m_IsLimitedSection;

			#endregion

			#region public
			//interface

			#region Простые свойства

			public bool Log
			{
				set
				{
					m_Log = value;
				}
				get
				{
					return m_Log;
				}
			}

			public string ModuleLogPoint
			{
				set
				{
					m_ModuleLogPoint = value;
					// A log point implies logging, so the debug trace is written for this item
					// even if Log was never set.
					m_Log = true;
				}
				get
				{
					return m_ModuleLogPoint;
				}
			}

			public string Name
			{
				set
				{
					m_Name = value;
				}
				get
				{
					return m_Name;
				}
			}

			public ThreadPriority Priority
			{
				set
				{
					m_Priority = value;
				}
				get
				{
					return m_Priority;
				}
			}

			public uint OrderTick
			{
				get
				{
					return m_OrderTick;
				}
			}

			public EInvokerType InvokerType
			{
				get
				{
					return m_InvokerType;
				}
			}

			public ThreadStart Invoker
			{
				set
				{
					m_Invoker = value;
					// Assigning null clears the type only if it still points at this invoker.
					// Clearing one invoker never undoes another invoker that was set later.
					if (value != null)
					{
						m_InvokerType = EInvokerType.ThreadStart;
					}
					else
					{
						if (m_InvokerType == EInvokerType.ThreadStart)
							m_InvokerType = EInvokerType.None;
					}
				}
				get
				{
					return m_Invoker;
				}
			}

			public CommonHandler InvokerAlternative
			{
				set
				{
					m_InvokerAlternative = value;
					if (value != null)
					{
						m_InvokerType = EInvokerType.CommonHandler;
					}
					else
					{
						if (m_InvokerType == EInvokerType.CommonHandler)
							m_InvokerType = EInvokerType.None;
					}
				}
				get
				{
					return m_InvokerAlternative;
				}
			}

			public Delegate InvokerDelegate
			{
				set
				{
					m_InvokerDelegate = value;
					if (value != null)
					{
						m_InvokerType = EInvokerType.Delegate;
					}
					else
					{
						if (m_InvokerType == EInvokerType.Delegate)
							m_InvokerType = EInvokerType.None;
					}
				}
				get
				{
					return m_InvokerDelegate;
				}
			}

			public object[] InvokerParam
			{
				set
				{
					m_InvokerParam = value;
				}
				get
				{
					return m_InvokerParam;
				}
			}

			public string LimitName
			{
				set
				{
					m_LimitName = value;
				}
				get
				{
					return m_LimitName;
				}
			}

			public int LimitCount
			{
				set
				{
					m_LimitCount = value;
				}
				get
				{
					return m_LimitCount;
				}
			}

			#endregion

			//
			//
			//
			internal bool CheckIsLimitedSection()
			{
				// An item is counted against a section only if it has both a non-empty name and a
				// non-zero count. Otherwise StartThreadLimited falls back to plain StartThread.
				return (m_LimitName != "" && m_LimitCount != 0);
			}

			internal bool IsLimitedSection()
			{
				return m_IsLimitedSection;
			}

			internal void SetLimitedSection()
			{
				m_IsLimitedSection = true;
			}
			
			#endregion

			//
			//	Тип функции, которая будет выполняться потоками из пула
			//
			public enum EInvokerType : int
			{
				None,
				ThreadStart,
				CommonHandler,
				Delegate
			}
		}

		//
		//	Класс, описывающий необходимые параметры потока,
		//	кэшированного в пуле потоков
		//
		private class CCachedThread
		{
			//fields
			private ManualResetEvent			resetEvent;
			/// <summary>
			/// Written by Invoke on the caller's thread and read by the pool thread after the event
			/// wakes it. It is nulled before the thread goes back to the pool.
			/// </summary>
			private volatile CThreadStartInfo				startInfo;
			private Thread						objectThread;
			private int							threadId;
			private uint						lastUsageTick;
			private volatile bool				m_Exit;
			/// <summary>
			/// Guards RemoveThread so the queue rotation and Exit signal happen once per thread.
			/// </summary>
			private volatile bool				m_IsRemoved;

			//statics
			private static int					m_CachedCounter;
			
			//
			//	Интерфейс
			//
			public Thread ObjectThread
			{
				get { return objectThread; } 
			}

			public int ThreadId
			{
				get { return threadId; }
			}

			public uint LastUsageTick
			{
				set { lastUsageTick = value; } 
				get { return lastUsageTick; } 
			}

			public bool Exit
			{
				// Setting true also signals the event, so a thread blocked in WaitOne wakes, sees
				// m_Exit and leaves its loop.
				set
				{
					m_Exit = value;
					if (value && resetEvent != null)
						resetEvent.Set();
				}

				get { return m_Exit; }
			}

			public bool IsRemoved
			{
				set { m_IsRemoved = value; }
				get { return m_IsRemoved; }
			}

			//
			//	Конструктор
			//
			public CCachedThread()
			{
				// The event starts unsignaled, so the new thread parks in WaitOne until Invoke
				// supplies work.
				resetEvent = CreateEvent(false);
				objectThread = CreateThreadSimple(new ThreadStart(ThreadPoolFunc));
				objectThread.IsBackground = true;
				objectThread.Start();
			}

			//
			//	Деструктор
			//
			~CCachedThread()
			{
				// Only acts if the thread never reached the finally in ThreadPoolFunc, which
				// disposes both objects and nulls them.
				if (resetEvent != null)
				{
					DisposeEvent(ref resetEvent);
				}
				if (objectThread != null)
				{
					DisposeThreadSimple(objectThread);
				}
			}

			//
			//	Старт потока
			//
			public void Invoke(CThreadStartInfo startinfo)
			{
				// The work item's priority is applied to the pool thread before the event is set.
				// The thread restores Normal after the item finishes.
				objectThread.IsBackground = true;
				objectThread.Priority = startinfo.Priority;

				startInfo = startinfo;
				resetEvent.Set();
			}

			//
			//	Функция для потока из пула
			//
			private void ThreadPoolFunc()
			{
				try
				{
					try
					{
						// Each pool thread takes the next number from the shared counter for its
						// name. The id is kept as the key for the watcher map.
						int curcachedcounter = Interlocked.Increment(ref m_CachedCounter);

						objectThread.Name = "poolThread #"+curcachedcounter+"("+Utils.GetCurrentThreadId()+")";
						threadId = Utils.GetCurrentThreadId();

						// Loops until Exit is set: wait for a signal, run one item, clean up,
						// reset the event and return to the pool.
						while (!m_Exit)
						{
							resetEvent.WaitOne();
							// A signal caused by Exit, rather than by Invoke, ends the thread here
							// without running anything.
							if (m_Exit)
								return;

							if (startInfo == null)
							{
								if (ResourceCounter.m_ServiceDebug)
								{
									ServiceLog.Write("pThr", "==> Start error. null param.");
								}
								
								Log.Write("Error starting cached thread. null param");
							}
							else
							{
								//debug only
								bool doservicelog = (startInfo.Log || m_LogEveryThread) && ResourceCounter.m_ServiceDebug;
								// The method description is built only when this item or the
								// global LogEveryThread setting asks for debug logging, and only
								// when ServiceDebug is on.
								string exectext = "";
								if (doservicelog)
								{
									switch (startInfo.InvokerType)
									{
										case CThreadStartInfo.EInvokerType.ThreadStart:
											exectext = string.Format("[{0}:{1}] {2}->{3}()", startInfo.ModuleLogPoint,
												startInfo.Name, startInfo.Invoker.Method.DeclaringType, startInfo.Invoker.Method.Name);
											break;
										case CThreadStartInfo.EInvokerType.CommonHandler:
											exectext = string.Format("[{0}:{1}] {2}->{3}()", startInfo.ModuleLogPoint,
												startInfo.Name, startInfo.InvokerAlternative.Method.DeclaringType, startInfo.InvokerAlternative.Method.Name);
											break;
										case CThreadStartInfo.EInvokerType.Delegate:
											exectext = string.Format("[{0}:{1}] {2}->{3}()", startInfo.ModuleLogPoint,
												startInfo.Name, startInfo.InvokerDelegate.Method.DeclaringType, startInfo.InvokerDelegate.Method.Name);
											break;
									}
								}
								
								// Records the running method for this thread id so WatchExecLog
								// can show it. WatchExecEnd removes the entry after the work ends.
								if (ResourceCounter.m_WatchForThreads)
								{
									WatchExecBegin(threadId, startInfo);
								}
								
								bool abortmode = false;
								bool catched = false;

								try
								{
									if (ResourceCounter.m_ServiceDebug && doservicelog)
									{
										ServiceLog.Write("pThr", "==> Started "+exectext);
									}

									// ThreadStart takes no arguments. CommonHandler receives
									// InvokerParam as its array. A general Delegate is called by
									// reflection through DynamicInvoke with InvokerParam as the
									// argument list.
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

									if (ResourceCounter.m_ServiceDebug && doservicelog)
									{
										ServiceLog.Write("pThr", "<== Finished");
									}
								}
								catch (ThreadAbortException)
								{
									if (ResourceCounter.m_ServiceDebug && doservicelog)
									{
										ServiceLog.Write("pThr", "<== Aborted");
									}
									
									// Cancels the abort so this pool thread survives and goes on
									// serving items instead of ending.
									Thread.ResetAbort();
									abortmode = true;

									// An aborted item may leave the registered reader/writer lock
									// held on this thread, so it is released here.
									if (ResourceCounter.m_rwlock != null)
									{
										if (ResourceCounter.m_rwlock.IsReaderLockHeld || ResourceCounter.m_rwlock.IsWriterLockHeld)
										{
											Log.Write("pThr", string.Format("RWLOCK was not released!!! {0}, {1}", exectext,
												abortmode?"abort":(catched?"exception":"finish")));
											ResourceCounter.m_rwlock.ReleaseLock();
										}
									}
								}
								catch (Exception ex)
								{
									// Exceptions from the work item are logged and swallowed, so
									// one failing item does not end the pool thread.
									Log.Write("ThreadPool", ex.ToString());

									if (ResourceCounter.m_ServiceDebug && doservicelog)
									{
										ServiceLog.Write("pThr", "<== Excepted");
									}

									catched = true;
								}

								if (ResourceCounter.m_WatchForThreads)
								{
									WatchExecEnd(threadId);
								}
							}

							//section limit counter
							if (startInfo.IsLimitedSection())
							{
								// Frees the section slot this item held, counts it as performed,
								// and lets CheckSectionQueue start the next item waiting in the
								// same section.
								CLimitSection section = m_LimitSections[startInfo.LimitName] as CLimitSection;
								
								if (section != null)
								{
									section.DecrementCurrentCount();
									section.IncrementPerformedCount();
									CheckSectionQueue(section);
								}
							}
							//--

							
							startInfo = null;

							objectThread.Priority = ThreadPriority.Normal;
							// The reset must happen before PushThread. PushThread may call Invoke
							// on this same object with a waiting order, and Invoke sets the event.
							// A reset after the push would erase that signal and leave the order
							// stuck.
							resetEvent.Reset();

							// Returns the thread to the pool or hands it the next waiting order,
							// depending on PushThread and the free mode.
							ResourceCounter.PushThread(this);
						}
					}
					catch (ThreadAbortException)
					{
					}
					catch (Exception ex)
					{
						Log.Write("CacheThread error.", ex.ToString());
					}
				}
				finally
				{
					// Reached when the loop ends, for example after Exit. It lowers the thread
					// count, recycles or closes the event and drops the thread from both queues.
					// RemoveThread does nothing if a removal path already marked it.
					DisposeThreadSimple(Thread.CurrentThread);
					objectThread = null;
					DisposeEvent(ref resetEvent);
					resetEvent = null;
					RemoveThread(this);

					// In free modes 1 and 2 threads exit routinely, so the exit is logged only in
					// mode 0.
					if (ResourceCounter.m_CachedThreadFreeMode == 0)
					{
						Log.Write("CacheThread has exited");
					}
				}
			}


		}

		//
		//
		//
		private class CLimitSection
		{
			//
			public string				Name = "";
			/// <summary>
			/// Taken from the first item that names the section. Later items with the same name but
			/// a different count do not change it.
			/// </summary>
			public int					LimitCount;
			public int					LimitHighestCount = 5;
			
			//
			public Queue				SectionQueue = new Queue();

			//
			private int					m_CurrentCount;
			public int CurrentCount
			{
				get { return m_CurrentCount; } 
			}

			public int IncrementCurrentCount()
			{
				// CurrentCount is the number of slots in use. Callers increment first and
				// decrement if the new value is over LimitCount, so concurrent callers can never
				// both take the last slot.
				return Interlocked.Increment(ref m_CurrentCount);
			}

			public int DecrementCurrentCount()
			{
				return Interlocked.Decrement(ref m_CurrentCount);
			}

			//
			private uint				m_LastLogTick;

			public bool CheckLogTimeout()
			{
				uint currenttick = (uint)Environment.TickCount;
				// Unsigned subtraction survives the wrap of Environment.TickCount. For example, a
				// last tick of 4294967000 and a current tick of 1000 give 1296 ms. Returns true at
				// most once every 30 s per section.
				if (currenttick - m_LastLogTick > 30 * 1000)
				{
					m_LastLogTick = currenttick;
					return true;
				}
				return false;
			}

			//
			private int				m_PerformedCount;

			public int PerformedCount
			{
				get { return m_PerformedCount; }
			}

			public void IncrementPerformedCount()
			{
				Interlocked.Increment(ref m_PerformedCount);
			}
		}

		//
		//limited sections
		//
		
		private static Hashtable	m_LimitSections = new Hashtable();

		#endregion
		
		#region properties

		/// <summary>
		/// Invoked each timer tick with an array of timers, events, threads and busy pool threads,
		/// in that order.
		/// </summary>
		public static event CommonHandler OnWatcher;
		
		/// <summary>
		/// Removes every subscriber one by one from the invocation list, last to first.
		/// </summary>
		public static void CleanupEvents()
		{
			if (OnWatcher != null)
			{
				Delegate[] delegates = OnWatcher.GetInvocationList();
				for (int i = delegates.Length - 1; i >= 0; i--)
				{
					OnWatcher -= (CommonHandler)delegates[i];
				}
			}
		}

		public static bool ServiceDebug
		{
			set
			{
				m_ServiceDebug = value;
			}

			get
			{
				return m_ServiceDebug;
			}
		}

		#endregion

		#region public methods

		/// <summary>
		/// Called once from the private constructor. It starts the 500 ms housekeeping timer and
		/// reads settings. Logging and watching need the exact value "1". The event cache and
		/// cached invocation are on unless the value is "0", which includes a missing key.
		/// </summary>
		private static void Init()
		{
			m_StopEvent = CreateEvent(false);

			//Start timer
			m_Timer = ResourceCounter.CreateTimer(500);
			
			m_Timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
			m_Timer.Start();

			m_LogEveryThread = (AppConfiguration.AppSettings["LogEveryCachedThreadStart"] == "1");
			m_WatchForThreads = (AppConfiguration.AppSettings["WatchResourceThreads"] == "1");
			m_CachedThreadFreeMode = 0;

			//free mode
			string freemode = AppConfiguration.AppSettings["CachedThreadFreeMode"];
			// A missing, non-numeric or out-of-range CachedThreadFreeMode leaves mode 0.
			if (freemode != null)
			{
				try
				{
					int moderesult = int.Parse(freemode);
					if (moderesult >= 0 && moderesult <= 2)
						m_CachedThreadFreeMode = moderesult;
				}
				catch{}
			}

			//event & invocation cache
			m_UseEventCache = (AppConfiguration.AppSettings["UseEventCache"] != "0");
			m_UseCachedInvocation = (AppConfiguration.AppSettings["CachedAsyncInvocation"] != "0");
		}

		private ResourceCounter()
		{
			Init();
		}

		private static void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// The timer is stopped for the length of the handler and restarted in the finally, so
			// a slow tick delays the next one rather than overlapping it.
			m_Timer.Stop();

			//
			//statics
			//
			try
			{
				if (OnWatcher != null)
				{
					// Exceptions thrown by subscribers are swallowed so the housekeeping below
					// still runs.
					OnWatcher(new object[]{c_Timers, c_Events, c_Threads, m_AllThreads.Count-m_ThreadPool.Count});
				}
			}
			catch{}

			//
			//
			//
			int curthreadid = 0;
			try
			{
				if (m_WatchForThreads)
				{
					curthreadid = Utils.GetCurrentThreadId();
					// Marks the timer thread in the watcher map, so a limit message that PopThread
					// writes from inside CheckOrders names this handler.
					m_WatcherHash[curthreadid] = "RC::Timer_Elapsed";
				}

				//
				//
				if (!b_NoLimit)
				{
					// Tries to give waiting orders to threads and then retires idle threads (mode
					// 2 only).
					CheckOrders();
				}

				//
				//
				//
				FreeUnusedThreads();
			}
			finally
			{
				if (m_WatchForThreads)
				{
					m_WatcherHash.Remove(curthreadid);
				}

				m_Timer.Start();
			}
		}

		public static int CountThreads
		{
			get { return c_Threads; }
		}

		public static int CountThreadsActive
		{
			// Busy pool threads: every tracked thread minus those sitting idle in the pool queue.
			get { return (m_AllThreads.Count-m_ThreadPool.Count); }
		}

		public static int CountInvokers
		{
			get { return c_Invokers; }
		}

		public static int CountEvents
		{
			get { return c_Events; }
		}

		public static int CountTimers
		{
			get { return c_Timers; }
		}

		public static int CountErrors
		{
			get { return c_Errors; }
		}

		public static void RegisterRWLock(RWLockManager rwlock)
		{
			m_rwlock = rwlock;
		}

		/// <summary>
		/// Same busy count, used inside the limit checks.
		/// </summary>
		private static int c_UsedThreads
		{
			get { return (m_AllThreads.Count-m_ThreadPool.Count); }
		}

		#region free threads

		/// <summary>
		/// Only works in free mode 2. Other modes either keep idle threads forever or end them
		/// right away.
		/// </summary>
		private static void FreeUnusedThreads()
		{
			if (m_CachedThreadFreeMode != 2)
				return ;
			
			ThreadPriority savedtp = Thread.CurrentThread.Priority;
			if (savedtp != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = ThreadPriority.Highest;

			uint currenttick = (uint)System.Environment.TickCount;
			Hashtable toremove;
			int tpcount;
			int i;
			CCachedThread curthread;
			uint tickdif;

			// Rotates the idle queue once under its lock. Threads idle between 1000 ms and the
			// wrap guard are collected and the rest go back in order.
			lock(m_ThreadPool.SyncRoot)
			{
				toremove = new Hashtable();

				//перемещаем все потоки в конец очереди, попутно проверяя интервал неактивности
				for (tpcount = m_ThreadPool.Count, i = 0; i < tpcount; i++)
				{
					curthread = (CCachedThread)m_ThreadPool.Dequeue();
					tickdif = currenttick-curthread.LastUsageTick;
					// The upper bound keeps threads stamped just after currenttick was read. For
					// example, currenttick 5000 and a stamp of 5003 give 4294967293, which is
					// above uint.MaxValue-2000, so the thread stays.
					if (tickdif > 1000 && tickdif < uint.MaxValue-2000)
					{
						toremove[curthread.GetHashCode()] = curthread;
					}
					else
						m_ThreadPool.Enqueue(curthread);
				}
				
				// Still inside the pool lock, which also guards m_AllThreads in the pop and remove
				// paths. Collected threads leave the full list and are told to exit.
				RemoveThreads(toremove);
			}

			if (savedtp != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = savedtp;
		}

		#endregion

		#region private queue methods

		//
		//either pops a thread from the queued pool or
		//asks for a new one if the max count is not reached
		//
		private static CCachedThread PopThread()
		{
			return PopThread(false);
		}

		/// <summary>
		/// Returns null when the limits forbid a thread, and StartThread then queues the order. In
		/// limited mode a newly created thread is added to m_AllThreads; in the no-limit branch it
		/// is not.
		/// </summary>
		private static CCachedThread PopThread(bool highpriority)
		{
			CCachedThread retval = null;

			if (b_NoLimit)
			{
				ThreadPriority curthriority = Thread.CurrentThread.Priority;
				if (curthriority != ThreadPriority.Highest)
					Thread.CurrentThread.Priority = ThreadPriority.Highest;
				
				lock (m_ThreadPool.SyncRoot)
				{
					if (m_ThreadPool.Count > 0)
					{
						retval = m_ThreadPool.Dequeue() as CCachedThread;
					}
				}

				if (curthriority != ThreadPriority.Highest)
					Thread.CurrentThread.Priority = curthriority;

				if (retval == null)
					retval = new CCachedThread();
			}
			else
			{
				ThreadPriority curthriority = Thread.CurrentThread.Priority;
				if (curthriority != ThreadPriority.Highest)
					Thread.CurrentThread.Priority = ThreadPriority.Highest;

				lock (m_ThreadPool.SyncRoot)
				{
					if (m_ThreadPool.Count > 0)
					{
						// Idle threads are reused only while busy threads are under the low limit,
						// or for a high-priority request while the total is under the high limit.
						// For example, with low 10, high 20, 10 busy and 2 idle, a normal request
						// gets null but a Highest request reuses one.
						if (c_UsedThreads < c_LimitThreadMaxLow || (highpriority && m_AllThreads.Count < c_LimitThreadMaxHigh))
						{
							retval = m_ThreadPool.Dequeue() as CCachedThread;
						}
					}
					else
					{
						// With no idle thread, a new one is created only if the total number of
						// threads is still under the relevant limit.
						if (m_AllThreads.Count < c_LimitThreadMaxLow || (highpriority && m_AllThreads.Count < c_LimitThreadMaxHigh))
						{
							retval = new CCachedThread();
							m_AllThreads.Enqueue(retval);
						}
					}
				}

				if (curthriority != ThreadPriority.Highest)
					Thread.CurrentThread.Priority = curthriority;

				// A null result is logged, naming the caller from the watcher map when watching is
				// on.
				if (retval == null && ServiceDebug)
				{
					if (m_WatchForThreads)
					{
						object watchervalue = m_WatcherHash[Utils.GetCurrentThreadId()];
						
						ServiceLog.Write("RC", string.Format("Thread low limit reached (by {0})",
							watchervalue==null?"unknown":watchervalue));
					}
					else
						ServiceLog.Write("RC", "Thread low limit reached");
				}
			}

			return retval;
		}

		//
		//tries to get any thread
		//
		private static CCachedThread PopThreadLimit()
		{
			// Used by CheckOrders to get past the low limit. It ignores priority and allows reuse
			// or creation up to the high limit.
			CCachedThread retval = null;

			ThreadPriority curthriority = Thread.CurrentThread.Priority;
			if (curthriority != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = ThreadPriority.Highest;

			lock (m_ThreadPool.SyncRoot)
			{
				if (m_ThreadPool.Count > 0)
				{
					if (c_UsedThreads < c_LimitThreadMaxHigh)
					{
						retval = m_ThreadPool.Dequeue() as CCachedThread;
					}
				}
				else
				{
					if (m_AllThreads.Count < c_LimitThreadMaxHigh)
					{
						retval = new CCachedThread();
						m_AllThreads.Enqueue(retval);
					}
				}
			}

			if (curthriority != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = curthriority;

			return retval;
		}

		private static void PushThread(CCachedThread cachedthread)
		{
			PushThread(cachedthread, true);
		}

		/// <summary>
		/// If orders are waiting, the returning thread may take the head order at once instead of
		/// going idle. reuselow false, used by CheckOrders, skips the low-limit check.
		/// </summary>
		private static void PushThread(CCachedThread cachedthread, bool reuselow)
		{
			if (b_NoLimit)
			{
				ThreadPriority curthriority = Thread.CurrentThread.Priority;
				if (curthriority != ThreadPriority.Highest)
					Thread.CurrentThread.Priority = ThreadPriority.Highest;
				
				PushThreadAction(cachedthread);

				if (curthriority != ThreadPriority.Highest)
					Thread.CurrentThread.Priority = curthriority;
			}
			else
			{
				ThreadPriority prevthreadpriority = Thread.CurrentThread.Priority;
				if (prevthreadpriority != ThreadPriority.Highest)
					Thread.CurrentThread.Priority = ThreadPriority.Highest;

				bool dofree = false;
				// Count is read without the lock as a fast path and checked again inside it,
				// because another thread may have taken the last order.
				if (m_Orders.Count > 0)
				{
					lock (m_Orders.SyncRoot)
					{
						if (m_Orders.Count > 0)
						{
							// The returning thread is still counted as busy, hence the -1. For
							// example, with low 10 and 10 busy including this one, 9 < 10, so it
							// takes the order.
							if ((c_UsedThreads-1) < c_LimitThreadMaxLow || !reuselow)
							{
								//перекидывем ордер в свободный тред
								CThreadStartInfo forinvoke = m_Orders.Dequeue() as CThreadStartInfo;
								cachedthread.Invoke(forinvoke);
								dofree = true;
							}
						}
					}
				}

				// No order was assigned, so the free mode decides what happens to the thread.
				if (!dofree)
					PushThreadAction(cachedthread);

				if (prevthreadpriority != ThreadPriority.Highest)
					Thread.CurrentThread.Priority = prevthreadpriority;
			}
		}

		private static void PushThreadAction(CCachedThread cachedthread)
		{
			switch (m_CachedThreadFreeMode)
			{
				default:
					return ;

				// Mode 0 makes the thread idle again.
				case 0:
					lock (m_ThreadPool.SyncRoot)
					{
						m_ThreadPool.Enqueue(cachedthread);
					}
					break;
				// Mode 1 removes the thread and signals it to exit once its item is done.
				case 1:
					RemoveThread(cachedthread);
					break;
				case 2:
					// Mode 2 stamps the time it went idle, which FreeUnusedThreads compares
					// against its 1000 ms threshold.
					cachedthread.LastUsageTick = (uint)Environment.TickCount;
					lock (m_ThreadPool.SyncRoot)
					{
						m_ThreadPool.Enqueue(cachedthread);
					}
					break;
			}
		}

		private static void RemoveThread(CCachedThread cachedthread)
		{
			//если поток уже был удален, то выходим
			if (cachedthread.IsRemoved)
				return ;

			//разделяем поток
			ThreadPriority prevthreadpriority = Thread.CurrentThread.Priority;
			if (prevthreadpriority != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = ThreadPriority.Highest;

			// Rotates both queues once, dropping every entry that is this thread. A thread missing
			// from either queue is skipped without error.
			lock (m_ThreadPool.SyncRoot)
			{
				int tpcount = m_ThreadPool.Count;

				//удаляем из пула свободных потоков
				for (int i = 0; i < tpcount; i++)
				{
					CCachedThread cur = (CCachedThread)m_ThreadPool.Dequeue();
					if (cur != cachedthread)
						m_ThreadPool.Enqueue(cur);
				}

				//удаляем из пула всех потоков
				tpcount = m_AllThreads.Count;
				for (int i = 0; i < tpcount; i++)
				{
					CCachedThread cur = (CCachedThread)m_AllThreads.Dequeue();
					if (cur != cachedthread)
						m_AllThreads.Enqueue(cur);
				}
			}

			//восстанавливаем приоритет
			if (prevthreadpriority != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = prevthreadpriority;

			//помечаем поток на удаление
			cachedthread.IsRemoved = true;
			// Marks the thread before waking it, so the RemoveThread call in its own finally
			// returns at once.
			cachedthread.Exit = true;
		}

		private static void RemoveThreads(Hashtable toremove)
		{
			// Called under the pool lock from FreeUnusedThreads. It matches entries by GetHashCode
			// and marks each match removed, then signals it to exit.
			int tpcount = m_AllThreads.Count;

			//удаляем из пула всех потоков
			for (int i = 0; i < tpcount; i++)
			{
				CCachedThread cur = (CCachedThread)m_AllThreads.Dequeue();
				
				if (!toremove.Contains(cur.GetHashCode()))
					m_AllThreads.Enqueue(cur);
				else
				{
					//помечаем поток на удаление
					cur.IsRemoved = true;
					cur.Exit = true;
				}
			}
		}

		#endregion

		#region Start threads

		//
		//	Метод для запуска потока из пула.
		//	если текущее количество потоков больше чем m_LimitThreadMax, то выполнение
		//	потока будет отложено до освобождения какого-либо потока из пула.
		//
		public static Thread StartThread(CThreadStartInfo startinfo)
		{
			//check priority
			bool highpriority = (startinfo.Priority == ThreadPriority.Highest);

			//get thread
			CCachedThread cachedthread = PopThread(highpriority);

			//we found free thread, let him start
			if (cachedthread != null)
			{
				// The returned Thread is the pool thread, which will go on to run other items
				// after this one.
				cachedthread.Invoke(startinfo);
				return cachedthread.ObjectThread;
			}

			//push orders
			ThreadPriority curthriority = Thread.CurrentThread.Priority;
			if (curthriority != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = ThreadPriority.Highest;
			
			// No thread was available, so the item waits in the order queue until PushThread or
			// CheckOrders gives it a thread. Past 1,000,000 waiting orders the item is not queued,
			// yet null is still returned.
			lock (m_Orders.SyncRoot)
				if (m_Orders.Count < 1000000) //abnormal situation
					m_Orders.Enqueue(startinfo);

			//
			if (curthriority != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = curthriority;

			// Dumps what every watched thread is running, at most once a minute.
			if (m_WatchForThreads)
			{
				//log
				WatchExecLog();
			}

			//queued
			return null;
		}

		//
		//checks for thread per section limit
		//
		public static Thread StartThreadLimited(CThreadStartInfo startinfo)
		{
			// Items without a usable section name and count bypass the section logic entirely.
			if (!startinfo.CheckIsLimitedSection())
			{
				return StartThread(startinfo);
			}
			
			// Marked before starting, so the pool thread releases the slot when the work ends.
			startinfo.SetLimitedSection();
			CLimitSection section = m_LimitSections[startinfo.LimitName] as CLimitSection;

			//if we have not heard about it
			if (section == null)
			{
				// Double-checked lookup: a second lookup under the lock stops two callers from
				// each creating the same section.
				lock (m_LimitSections.SyncRoot)
				{
					section = m_LimitSections[startinfo.LimitName] as CLimitSection;
					if (section == null)
					{
						section = new CLimitSection();
						
						section.Name = startinfo.LimitName;
						section.LimitCount = startinfo.LimitCount;
						
						m_LimitSections[startinfo.LimitName] = section;
					}
				}
			}

			//check limit
			int newcurrentcount = section.IncrementCurrentCount();
			// Takes a slot optimistically. For example, with LimitCount 2 and two items running, a
			// third caller gets 3, which is over the limit, so it gives the slot back and the item
			// is queued.
			if (newcurrentcount <= section.LimitCount)
				return StartThread(startinfo);
			else
			{
				if (section.CheckLogTimeout())
					ServiceLog.Write("ResourceCounter", string.Format("Detected section limit on '{0}'. Active:{1}, Queued:{2}, Performed:{3}",
						section.Name, section.CurrentCount, section.SectionQueue.Count, section.PerformedCount));

				// After queuing, CheckSectionQueue is retried until it returns null. This picks up
				// slots freed while the item was being queued. The loop also stops when a started
				// item only went to the order queue, because StartThread returned null.
				section.DecrementCurrentCount();
			}

			//add queue
			lock (section.SectionQueue.SyncRoot)
				section.SectionQueue.Enqueue(startinfo);

			//check it
			while (CheckSectionQueue(section) != null)
			{
			}
			
			// Null means the item is waiting in the section queue or the order queue, not that it
			// was rejected.
			return null;
		}

		//
		//
		//
		private static Thread CheckSectionQueue(CLimitSection section)
		{
			// Called both when a section item finishes and from StartThreadLimited. It starts at
			// most one queued item per call.
			if (section.SectionQueue.Count == 0)
				return null;

			//check limit
			int newcurrentcount = section.IncrementCurrentCount();
			// The slot is reserved before dequeuing, so concurrent callers cannot start more items
			// than LimitCount.
			if (newcurrentcount > section.LimitCount)
			{
				section.DecrementCurrentCount();
				return null;
			}

			//check queue
			CThreadStartInfo startinfo = null;
			lock (section.SectionQueue.SyncRoot)
			{
				if (section.SectionQueue.Count > 0)
					startinfo = section.SectionQueue.Dequeue() as CThreadStartInfo;
			}
			
			// Another caller emptied the queue between the count check and the dequeue, so the
			// reserved slot is released.
			if (startinfo == null)
			{
				section.DecrementCurrentCount();
				return null;
			}

			//give it to time - reincrement
			return StartThread(startinfo);
		}
		
		//
		//	Методы, которые будут инкапсулировать шаблоны для CThreadStartInfo
		//
		public static Thread StartThread(CommonHandler invoker, object[] param)
		{
			// Convenience overloads that wrap a single invoker and its arguments in a start info
			// with default settings.
			CThreadStartInfo info = new CThreadStartInfo();
			info.InvokerAlternative = invoker;
			info.InvokerParam = param;

			return StartThread(info);
		}

		public static Thread StartThread(ThreadStart invoker)
		{
			CThreadStartInfo info = new CThreadStartInfo();
			info.Invoker = invoker;

			return StartThread(info);
		}

		public static Thread StartThread(Delegate invoker, object[] param)
		{
			CThreadStartInfo info = new CThreadStartInfo();
			info.InvokerDelegate = invoker;
			info.InvokerParam = param;

			return StartThread(info);
		}
		#endregion

		//
		//	Метод, позволяющий не создавать потоки при BeginInvoke
		//
		private static volatile bool		m_UseCachedInvocation;

		public static object BeginInvoke(Delegate invoker, object[] param)
		{
			// With cached invocation on, the call runs on the pool and the result is a Thread, or
			// null if queued. Otherwise it is the IAsyncResult from the delegate's BeginInvoke.
			// Callers cannot rely on a single result type.
			if (m_UseCachedInvocation)
			{
				return StartThread(invoker, param);
			}
			else
			{
				// The target delegate and its arguments are packed into one array, because
				// CommonHandler accepts only an object array.
				CommonHandler ch = new CommonHandler(AsyncInvoke);
				object[] mparams = new object[]{invoker, param};
				return ch.BeginInvoke(mparams, null, null);
			}
		}

		private static void AsyncInvoke(object[] param)
		{
			// Unpacks the pair built by BeginInvoke and calls the target by reflection.
			System.Delegate invoker = (System.Delegate)param[0];
			
			object[] par = param[1] as object[];
			
			invoker.DynamicInvoke(par);
		}

		#region set limits
		//
		//	Метод позволяющий указать межу открытых потоков
		//
		public static void SetThreadLimit(int lowmax, int highmax)
		{
			// The arguments are put in order, so SetThreadLimit(50, 20) sets low 20 and high 50.
			c_LimitThreadMaxLow = Math.Min(lowmax, highmax);
			c_LimitThreadMaxHigh = Math.Max(lowmax, highmax);
		}
		#endregion

		#region logging
		//
		//watch
		//

		private static void WatchExecBegin(int threadid, CThreadStartInfo startinfo)
		{
			// The delegate's declaring type, method and start time are stored against the thread
			// id, for example "Type::Method at 12:00:00.000".
			Delegate execdelegate = null;

			switch (startinfo.InvokerType)
			{
				case CThreadStartInfo.EInvokerType.ThreadStart:
					execdelegate = startinfo.Invoker;
					break;
				case CThreadStartInfo.EInvokerType.CommonHandler:
					execdelegate = startinfo.InvokerAlternative;
					break;
				case CThreadStartInfo.EInvokerType.Delegate:
					execdelegate = startinfo.InvokerDelegate;
					break;
			}

			if (execdelegate == null)
				return ;

			DateTime curtime = DateTime.Now;
			string exectext = string.Format("{0}::{1} at {2}", execdelegate.Method.DeclaringType.ToString(),
				execdelegate.Method.ToString(), curtime.ToString("HH:mm:ss.fff"));

			m_WatcherHash[threadid] = exectext;
		}

		private static void WatchExecEnd(int threadid)
		{
			m_WatcherHash.Remove(threadid);
		}

		private static void WatchExecLog()
		{
			try
			{
				uint curtick;
				uint deltick;

				// The tick check and update happen under the lock, so a flood of queued requests
				// writes the map at most once every 60 s.
				lock(m_WatchLogTickLockObj)
				{
					curtick = (uint)Environment.TickCount;
					deltick = curtick - m_WatchLastLogTick;

					if (deltick < 60000)
						return ;

					m_WatchLastLogTick = curtick;
				}

				//calc
				DictionaryEntry[] threadstart = new DictionaryEntry[m_WatcherHash.Count];
				// Copies a snapshot of the map. The logged count reads the map again, so it can
				// differ from the snapshot size.
				m_WatcherHash.CopyTo(threadstart, 0);

				StringBuilder builder = new StringBuilder();

				for (int i = 0; i < threadstart.Length; i++)
				{
					int dicthash = (int)threadstart[i].Key;
					string execstart = (string)threadstart[i].Value;
					builder.Append(string.Format("\t{0}\t{1}\r\n", dicthash, execstart));
				}

				//log
				ServiceLog.Write("ResourceCounter", string.Format("Detected thread acquire limit. Viewed {0}/{1}. Current map is:\r\n{2}",
					m_WatcherHash.Count, threadstart.Length, builder.ToString()));
			}
			catch (Exception ex)
			{
				Log.Write(ex.ToString());
			}			
		}

		#endregion

		#region CheckOrders
		//
		//проверяет очередь запущенных потоков, при возможности назначая их на выполнение другим
		//
		private static void CheckOrders()
		{
			//fastcheck
			if (m_Orders.Count == 0)
				return ;
			
			//main priority
			ThreadPriority oldpriority = Thread.CurrentThread.Priority;
			// Runs on the timer thread at Highest priority and restores the old priority in the
			// finally, even on the early returns.
			if (oldpriority != ThreadPriority.Highest)
				Thread.CurrentThread.Priority = ThreadPriority.Highest;
			
			try
			{
				//low thread reused if we have spare low count
				while (m_Orders.Count > 0)
				{
					// First, waiting orders get threads within the normal low limit. PushThread
					// with reuselow false assigns the head order directly, or returns the thread
					// to the pool if the queue emptied meanwhile.
					CCachedThread ct = PopThread();
					if (ct == null)
					{
						//no thread - exit
						break;
					}
					PushThread(ct, false);
				}

				//we still have orders, but no threads - force to reuse high
				if (m_Orders.Count > 0)
				{
					//round orders counter - attempt to reduce thread aquire
					uint deltick;

					// Orders remain but the low limit is used up. Going past it is throttled by
					// the time since m_LastOrderTick.
					deltick = (uint)Environment.TickCount - m_LastOrderTick;

					if (deltick < 400)
						return ; 

					//check top order
					CThreadStartInfo orderstart = null;
					lock (m_Orders.SyncRoot)
					{
						if (m_Orders.Count > 0)
							orderstart = m_Orders.Peek() as CThreadStartInfo;
					}
					if (orderstart == null)
						return ;
					
					// The head order must have waited at least 300 ms. For example, an order
					// queued at tick 10000 is skipped at 10250 and served at 10750.
					deltick = (uint)Environment.TickCount - orderstart.OrderTick;
					if (deltick < 300)
						return ;

					//try getting thread
					CCachedThread ct = PopThreadLimit();
					if (ct == null)
						return ;
					PushThread(ct, false);
				}
			}
			finally
			{
				if (oldpriority != ThreadPriority.Highest)
					Thread.CurrentThread.Priority = oldpriority;
			}
		}
		#endregion

		#region Статические методы для оборачивания работы с потоками
		//
		//	Класс реализован так, чтобы иметь возможность в любой момент учитывать все создаваемые потоки
		//
		public static Thread CreateThread(ThreadStart start)
		{
			// Creations through this method are spaced at least 15 ms apart under a lock. For
			// example, a previous start at 1000 and a call at 1006 wait 9 ms on m_StopEvent. The
			// thread is returned unstarted.
			Thread retvalthr;
			
			lock (m_ThreadCreateLock)
			{
				uint curtick = (uint)Environment.TickCount;
				uint deltick = curtick - m_LastThreadStartedTick;

				if (deltick < 15)
					ApiEvent.WaitForEventCtrl(m_StopEvent, (int)(15-deltick));

				m_LastThreadStartedTick = (uint)Environment.TickCount;

				Thread newthr = new Thread(start);
				Interlocked.Increment(ref ResourceCounter.c_Threads);

				retvalthr = newthr;
			}

			return retvalthr;
		}

		public static Thread CreateThreadSimple(ThreadStart start)
		{
			Thread retvalthr;
			// Same counting as CreateThread, but without the spacing or the lock. Pool threads are
			// created this way.
			Thread newthr = new Thread(start);
			Interlocked.Increment(ref ResourceCounter.c_Threads);
			retvalthr = newthr;

			return retvalthr;
		}

		public static void DisposeThread(Thread t)
		{
		}

		public static void DisposeThreadSimple(Thread t)
		{
			// Only lowers the counter. The thread argument is not used, so each call must match
			// one create.
			Interlocked.Decrement(ref ResourceCounter.c_Threads);
		}

		public static void IncrementInvokerThreads(Thread t)
		{
			Interlocked.Increment(ref ResourceCounter.c_Invokers);
		}

		public static void DecrementInvokerThreads(Thread t)
		{
			Interlocked.Decrement(ref ResourceCounter.c_Invokers);
		}

		public static bool CheckThreadState(ThreadState state, ThreadState check)
		{
			// True if any flag of check is set in state.
			return ((state & check) > 0);
		}

		public static string GetThreadStackTrace(Thread thread)
		{
			bool tempsuspended = false;
			
			try
			{
				ThreadState currentstate = thread.ThreadState;

				// Another live thread is suspended so its stack can be read, unless it is already
				// suspended or about to be. Only a thread suspended here is resumed in the
				// finally.
				if (thread != Thread.CurrentThread && thread.IsAlive && 
					!CheckThreadState(thread.ThreadState, ThreadState.Suspended) && 
					!CheckThreadState(thread.ThreadState, ThreadState.SuspendRequested))
				{
					thread.Suspend();
					tempsuspended = true;
				}

				StringBuilder builder = new StringBuilder();
				builder.Append(string.Format("\n\tThreadState at start: {0}", currentstate));
				builder.Append(string.Format("\n\tThreadState now: {0}", thread.ThreadState));
				
				// Frames come with file and line information where symbols exist. Any failure is
				// logged and an empty string is returned.
				StackTrace st = new StackTrace(thread, true);
				for (int i=0;i<st.FrameCount;i++) 
				{ 
					StackFrame sf = st.GetFrame(i);
					MethodBase mi = sf.GetMethod();
					builder.Append(string.Format("\n\tat {0}.{1} in {2}:{3}", mi.DeclaringType.FullName, mi.Name, sf.GetFileName(), sf.GetFileLineNumber()));
				}

				return builder.ToString();
			}
			catch (Exception ex)
			{
				Log.Write(ex.ToString());
				return "";
			}
			finally
			{
				try
				{
					if (thread != Thread.CurrentThread && thread.IsAlive)
					{
						if (tempsuspended)
						{
							bool resumed = false;

							// The switch matches only exact values. A background thread reports
							// Background combined with Suspended, so the flag test below is what
							// resumes it.
							switch (thread.ThreadState)
							{
								case ThreadState.SuspendRequested:
								case ThreadState.Suspended:
									thread.Resume();
									resumed = true;
									break;
							}
			
							//something's gone wrong... let's try
							if (!resumed)
							{
								if (CheckThreadState(thread.ThreadState, ThreadState.Suspended) ||
									CheckThreadState(thread.ThreadState, ThreadState.SuspendRequested))
								{
									thread.Resume();
									resumed = true;
								}
							}
			
							if (!resumed)
								Log.Write(string.Format("non resumed: {0}", thread.ThreadState));
						}
					}
				}
				catch (Exception ex)
				{
					Log.Write(ex.ToString());
				}
			}
		}
		#endregion

		#region Events & Timers
		//
		//flags
		//
		private static bool		m_UseEventCache;

		//
		//	Методы, которые будут инкапсулировать шаблоны для ManualResetEvent, Timer
		//
		public static ManualResetEvent CreateEvent(bool initialstate)
		{
			ManualResetEvent retvalue = null;

			//use cache first - warning! it causes more memort usage, but less for GC
			if (m_UseEventCache)
			{
				lock(m_LockObjectEvent)
				{
					while (retvalue == null)
					{
						// Reuses a cached event and sets or resets it to the requested state. A
						// null entry is logged and the next entry is tried. With nothing cached, a
						// new event is created and recorded in m_WHList.
						if (m_MREUnusedList.Count > 0)
						{
							retvalue = m_MREUnusedList.Dequeue() as ManualResetEvent;
							if (retvalue == null)
							{
								Log.Write("ResourceCounter", "Found null mre in hash");
							}
							else
							{
								try
								{
									if (initialstate)
										retvalue.Set();
									else
										retvalue.Reset();
									break ;
								}
								catch (ObjectDisposedException)
								{
									Log.Write("ResourceCounter", "Found disposed mre in hash");
								}
								catch (Exception ex2)
								{
									Log.Write("ResourceCounter", string.Format("Found error mre in hash ({0})", ex2.Message));
								}
							}
						}
						else
						{
							retvalue = new ManualResetEvent(initialstate);
							m_WHList.Enqueue(retvalue);
							break ;
						}
					}
				}
			}
			else
			{
				retvalue = new ManualResetEvent(initialstate);
			}

			// Counted whether the event came from the cache or was created new.
			Interlocked.Increment(ref ResourceCounter.c_Events);

			return retvalue;
		}

		public static AutoResetEvent CreateAutoEvent(bool initialstate)
		{
			// Same caching scheme as CreateEvent, but drawn from the auto-reset queue.
			AutoResetEvent retvalue = null;

			//use cache first - warning! it causes more memort usage, but less for GC
			if (m_UseEventCache)
			{
				lock(m_LockObjectEvent)
				{
					while (retvalue == null)
					{
						if (m_AREUnusedList.Count > 0)
						{
							retvalue = m_AREUnusedList.Dequeue() as AutoResetEvent;
							if (retvalue == null)
							{
								Log.Write("ResourceCounter", "Found null are in hash");
							}
							else
							{
								try
								{
									if (initialstate)
										retvalue.Set();
									else
										retvalue.Reset();
									break ;
								}
								catch (ObjectDisposedException)
								{
									Log.Write("ResourceCounter", "Found disposed are in hash");
								}
								catch (Exception ex2)
								{
									Log.Write("ResourceCounter", string.Format("Found error are in hash ({0})", ex2.Message));
								}
							}
						}
						else
						{
							retvalue = new AutoResetEvent(initialstate);
							m_WHList.Enqueue(retvalue);
							break ;
						}
					}
				}
			}
			else
			{
				retvalue = new AutoResetEvent(initialstate);
			}

			Interlocked.Increment(ref ResourceCounter.c_Events);

			return retvalue;
		}

		//
		public static void DisposeEventWOHash(ref ManualResetEvent wh)
		{
			if (wh != null)
			{
				// Closes the handle even when the event cache is on, so it never returns to the
				// cache.
				wh.Close();
				wh = null;
				Interlocked.Decrement(ref ResourceCounter.c_Events);
			}
			else
			{
				Interlocked.Increment(ref ResourceCounter.c_Errors);
			}
		}
		
		//
		public static void DisposeEvent(ref ManualResetEvent wh)
		{
			// A null argument only raises the error counter.
			if (wh == null)
			{
				Interlocked.Increment(ref ResourceCounter.c_Errors);
				return ;
			}

			Utils.GetWaitHandle(wh);

			if (m_UseEventCache)
			{
				ManualResetEvent curmre = wh;
				// The event is set before going back to the cache, which releases anything still
				// waiting on it. CreateEvent resets it to the requested state on reuse. The
				// caller's reference is nulled through ref.
				wh.Set();
				wh = null;
				lock(m_LockObjectEvent)
				{
					m_MREUnusedList.Enqueue(curmre);
				}
			}
			else
			{
				// Without the cache, the handle is closed and not reused.
				wh.Close();
				wh = null;
			}

			Interlocked.Decrement(ref ResourceCounter.c_Events);
		}

		public static void DisposeEvent(ref AutoResetEvent wh)
		{
			if (wh == null)
			{
				Interlocked.Increment(ref ResourceCounter.c_Errors);
				return ;
			}

			// Auto-reset counterpart: set, queued for reuse and the caller's reference nulled, or
			// closed when the cache is off.
			if (m_UseEventCache)
			{
				AutoResetEvent curre = wh;
				wh.Set();
				wh = null;
				lock(m_LockObjectEvent)
				{
					m_AREUnusedList.Enqueue(curre);
				}
			}
			else
			{
				wh.Close();
				wh = null;
			}

			Interlocked.Decrement(ref ResourceCounter.c_Events);
		}

		//
		public static Timer CreateTimer()
		{
			return CreateTimer(0);
		}

		public static Timer CreateTimer(double interval)
		{
			Timer retvalue = null;

			// A zero or negative interval leaves the timer with its default interval.
			if (interval > 0)
			{
				retvalue = new Timer(interval);
			}
			else
			{
				retvalue = new Timer();
			}

			Interlocked.Increment(ref ResourceCounter.c_Timers);

			return retvalue;
		}

		public static void DisposeTimer(ref Timer timer)
		{
			if (timer != null)
			{
				// Stops, closes and disposes the timer, nulls the caller's reference and lowers
				// the timer count. A null timer counts as an error.
				timer.Stop();
				timer.Close();
				timer.Dispose();
				timer = null;

				Interlocked.Decrement(ref ResourceCounter.c_Timers);
			}
			else
			{
				Interlocked.Increment(ref ResourceCounter.c_Errors);
			}
		}

		#endregion
		#endregion

		#region fields and storages

		/// <summary>
		/// Idle manual-reset and auto-reset events waiting for reuse, guarded by m_LockObjectEvent.
		/// </summary>
		private static Queue		m_MREUnusedList = new Queue();
		private static Queue		m_AREUnusedList = new Queue();
		/// <summary>
		/// Receives every event created while the cache is on. Nothing shown removes entries.
		/// </summary>
		private static Queue		m_WHList = new Queue();
		private static object		m_LockObjectEvent = new object();

		//
		//
		//
		private static uint			m_LastThreadStartedTick = 0;
		/// <summary>
		/// Guards m_LastThreadStartedTick, so the 15 ms spacing in CreateThread holds across
		/// threads.
		/// </summary>
		private static object		m_ThreadCreateLock = new object();

		#endregion
	}
}
