/*
 * Tracks what each thread is doing and periodically writes health data about the service to the
 * watcher log. Code that wants watching calls Enter and Exit in pairs on one thread, and these
 * push and trim a per-thread stack of call records held in the shared m_ThreadHash. A one-second
 * WatchTimer on the single Watcher instance m_w checks the innermost record of every stack against
 * its timeout. On every pass, or on every sixtieth pass, it also logs memory, handles, per-process
 * and per-thread CPU usage and optional performance counters. Separately, the tactators (a 100 ms
 * timer and a dedicated thread) measure the real interval between their own ticks and log
 * intervals above the threshold set by TactatorLogType. Init must run before Start, before the
 * property setters that use m_w, and before ResourceCounter callbacks.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Timers;
using System.Threading;

using lanvaria.Objects;
using lanvaria.LogServer;
using lanvaria.Classes;

namespace lanvaria.Service
{
	public	class Watcher
	{
		/// <summary>
		/// One watched call. It holds a description, a timeout in ms, and its start time taken
		/// twice: as a wrapping uint tick count for the timeout arithmetic, and as wall-clock time
		/// for display only. AlreadyLogged makes the watch timer report a given call at most once.
		/// </summary>
		public class CThreadFuncCall 
		{
			public string FuncDescription;
			public uint StartTick;
			public DateTime StartDateTime;
			public int TimeOut;

			public bool AlreadyLogged;

			public CThreadFuncCall(string func, int timems)
			{
				this.FuncDescription = func;
				this.TimeOut = timems;
				// Cast to uint so that later differences such as tick - StartTick stay correct
				// when Environment.TickCount wraps past Int32.MaxValue into negative values.
				this.StartTick = (uint)Environment.TickCount;
				this.StartDateTime = DateTime.Now;
			}
		}

		/// <summary>
		/// Call stack for one thread, keyed in m_ThreadHash by the id from
		/// Utils.GetCurrentThreadId. Records are added by Enter on that thread, while the watch
		/// timer and PrintAllToLog read them from other threads, hence the synchronized list and
		/// the locks on its SyncRoot.
		/// </summary>
		public class CThreadWatch : IDisposable
		{
			public int Handle;                 // Thread handle
			public string Name;                // Thread name

			public ArrayList FunctionStack;      // Текущий стэк вызова

			public CThreadWatch(int handle, string name)
			{
				this.Handle = handle;
				this.Name = name;
				// The capacity of 50 only presizes the list; deeper nesting still works.
				this.FunctionStack = ArrayList.Synchronized(new ArrayList(50));
			}

			#region IDisposable Members

			/// <summary>
			/// Afterwards FunctionStack is null, so EnterFunc, ExitFunc and WriteLog must not be
			/// called on a disposed instance.
			/// </summary>
			public void Dispose()
			{
				this.FunctionStack.Clear();
				this.FunctionStack = null;
				this.Handle = 0;
				this.Name = null;
			}

			#endregion

			/// <summary>
			/// Pushes a record and returns the new depth, which is 1-based: the outermost call
			/// returns 1. Enter hands this number to the caller, who passes it back to Exit. The
			/// timeout is truncated to int, so 1500.9 becomes 1500.
			/// </summary>
			public int EnterFunc(string func, double timems)
			{
				CThreadFuncCall fc = new CThreadFuncCall(func, (int)timems);
				lock(this.FunctionStack.SyncRoot)
				{
					this.FunctionStack.Add(fc);
					return this.FunctionStack.Count;
				}
			}

			public void ExitFunc(int index)
			{
				lock(this.FunctionStack.SyncRoot)
				{
					// Removes the record at depth index and every record above it, so nested calls
					// that never exited are dropped too. Example: with 5 records and index 3,
					// RemoveRange(2, 3) leaves the first 2.
					this.FunctionStack.RemoveRange(index - 1, this.FunctionStack.Count - index + 1);
				}
			}

			/// <summary>
			/// Writes the stack from innermost to outermost call as one watcher log entry. The text
			/// is built under the lock, and the log write happens after the lock is released.
			/// </summary>
			public void WriteLog()
			{
				StringBuilder sb = new StringBuilder();
				lock(this.FunctionStack.SyncRoot)
				{
					for(int i = this.FunctionStack.Count - 1; i >= 0 ; i--)
					{
						CThreadFuncCall fc = (this.FunctionStack[i] as CThreadFuncCall);
						sb.Append(String.Format("\t{0}, started at {1} ({2}), timeout {3} ms\n",
							fc.FuncDescription,
							fc.StartDateTime.ToString("HH:mm:ss:ffff"),
							fc.StartTick,
							fc.TimeOut)
						);
					}
				}
				WatcherLog.Write(String.Format("Elapsed.  threadhandle: '{0}', threadname: '{1}'\n",
					this.Handle.ToString(), this.Name), sb.ToString());
			}
		}

		/// <summary>
		/// Тип записи о состоянии тактировщиков в системном логе
		/// </summary>
		public enum ETactatorLogType 
		{
			None = 0,
			g120 = 1,
			g200 = 2,
			g500 = 3,
			g1000 = 4,
			g5000 = 5
		}
		/// <summary>
		/// Smallest tick interval in ms that gets logged. The TactatorLogType setter keeps it in
		/// step; the default of 200 matches the default g200.
		/// </summary>
		private static uint m_TactatorMinLogValue = 200;
		private static uint m_TactatorLowMaxValue = 50;

		private static ETactatorLogType m_TactatorLogType = Watcher.ETactatorLogType.g200;
		/// <summary>
		/// Тип записи о состоянии тактировщиков в системном логе
		/// </summary>
		public static Watcher.ETactatorLogType TactatorLogType
		{
			get 
			{
				return m_TactatorLogType;
			}
			set 
			{
				// Every assignment re-runs the start or stop below, even one that repeats the
				// current value; StartTactators returns at once if already active. The setter uses
				// m_w, so Init must run first. Example: with g500, a 300 ms interval is ignored
				// and a 700 ms interval is logged.
				m_TactatorLogType = value;
				switch(m_TactatorLogType)
				{
					case ETactatorLogType.None: 
						// Никогда не записывать в лог
						m_TactatorMinLogValue = uint.MaxValue;
						m_TactatorLowMaxValue = 0;
						break;
					case ETactatorLogType.g120: 
						m_TactatorMinLogValue = 120;
						m_TactatorLowMaxValue = 80;
						break;
					case ETactatorLogType.g200: 
						m_TactatorMinLogValue = 200;
						m_TactatorLowMaxValue = 50;
						break;
					case ETactatorLogType.g500: 
						m_TactatorMinLogValue = 500;
						m_TactatorLowMaxValue = 20;
						break;
					case ETactatorLogType.g1000: 
						m_TactatorMinLogValue = 1000;
						m_TactatorLowMaxValue = 10;
						break;
					case ETactatorLogType.g5000: 
						m_TactatorMinLogValue = 5000;
						m_TactatorLowMaxValue = 2;
						break;
				}

				// Запускать потоки, считающие метроном, только если необходимо
				if(m_TactatorLogType != ETactatorLogType.None)
				{
					m_w.StartTactators();
				}
				else
				{
					m_w.StopTactators();
				}
			}
		}

		/// <summary>
		/// Serializes StartTactators and StopTactators, so at most one tactator timer and one
		/// tactator thread are created per start.
		/// </summary>
		private object m_TactStartStopLock = new object();
		/// <summary>
		/// Makes the read and update of m_TactTimerTick one step, since System.Timers.Timer can run
		/// overlapping Elapsed handlers on pool threads.
		/// </summary>
		private object m_TactTimerLock = new object();

		/// <summary>
		/// Loop condition of the tactator thread. It is volatile so that StopTactators clearing it
		/// is seen by that thread.
		/// </summary>
		private volatile bool m_TactatorActive = false;

		/// <summary>
		/// Signaled while no tactator thread is running: it is created signaled, reset when the
		/// thread starts, and set in the thread's finally block. StopTactators waits on it.
		/// </summary>
		private ManualResetEvent m_TactThreadEvent;
		private System.Timers.Timer m_TactTimer;
		/// <summary>
		/// Tick of the previous timer tactator callback; zero means no tick is recorded.
		/// </summary>
		private volatile uint m_TactTimerTick = 0;
		/// <summary>
		/// Tick of the previous tactator thread pass; zero means no tick is recorded.
		/// </summary>
		private volatile uint m_TactThreadTick = 0;

		/// <summary>
		/// The tactator thread waits on this with a 100 ms timeout, and that wait is what paces its
		/// loop.
		/// </summary>
		private ManualResetEvent m_StopEvent;

		/// <summary>
		/// Creates each event once per Watcher instance. It must run before StartTactators, whose
		/// thread calls Reset on m_TactThreadEvent.
		/// </summary>
		private void InitTactators()
		{
			if(m_StopEvent == null)
				m_StopEvent = new ManualResetEvent(false);

			if(m_TactThreadEvent == null)
				m_TactThreadEvent = new ManualResetEvent(true);
		}

		private void StartTactators()
		{
			lock(m_TactStartStopLock)
			{
				// Repeated starts are ignored, so both the TactatorLogType setter and Start can
				// call this.
				if(m_TactatorActive) return;
				m_TactatorActive = true;

				// Seeding both ticks with the current time makes the first measured intervals
				// about 100 ms rather than the whole time since boot.
				this.m_TactTimerTick = (uint) Environment.TickCount;
				this.m_TactThreadTick = (uint) Environment.TickCount;

				this.m_TactTimer = new System.Timers.Timer(100); // Каждые 100 мс
				this.m_TactTimer.Elapsed += new ElapsedEventHandler(TactTimer_Elapsed);
				this.m_TactTimer.Start();

				Thread t = new Thread(new ThreadStart(TactThreadFunc));
				t.Name = "TactatorThread";
				t.Priority = ThreadPriority.AboveNormal;
				// Background thread, so it does not keep the process alive on shutdown.
				t.IsBackground = true;
				t.Start();
			}

			lanvaria.LogServer.WatcherLog.Write("Tact", "Tactators were started (timer, thread)");
		}

		private void StopTactators()
		{
			lock(m_TactStartStopLock)
			{
				// The previous state decides whether there is a thread to wait for. With the flag
				// cleared, the thread leaves its loop after its current wait of up to 100 ms and
				// then sets m_TactThreadEvent.
				bool bActive = m_TactatorActive;
				m_TactatorActive = false;

				// Остановить таймер и ожидать его остановки
				if(this.m_TactTimer != null)
				{
					this.m_TactTimer.Stop();
					this.m_TactTimer.Close();
					this.m_TactTimer.Dispose();
					this.m_TactTimer = null;
					lanvaria.LogServer.WatcherLog.Write("Tact", "Tactator Timer was stopped");
				}

				// Остановить поток и ожидать его остановки
				if(bActive && m_TactThreadEvent != null)
				{
					// Blocks until the thread's finally block sets the event. It does so while
					// still holding m_TactStartStopLock, so a concurrent StartTactators cannot
					// create a new thread until the old one has finished.
					lanvaria.Objects.Static.ApiEvent.WaitForEventCtrl(m_TactThreadEvent, -1);
				}

				// Zero marks that no previous tick exists; StartTactators seeds both values again.
				this.m_TactTimerTick = 0;
				this.m_TactThreadTick = 0;
			}
		}

		/// <summary>
		/// Measures the real interval between two timer callbacks. The tick is read before taking
		/// the lock, so a callback held up on the lock still measures from the moment it began.
		/// Example: a previous tick of 10000 and a current tick of 10350 give a span of 350.
		/// </summary>
		private void TactTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			uint span = 0;
			uint tick = (uint) Environment.TickCount;

			lock(m_TactTimerLock)
			{
				span = tick - m_TactTimerTick; 
				m_TactTimerTick = tick; // Обновить tick последнего вызова
			}

			this.CheckTactator(span, "Timers");
		}

		/// <summary>
		/// Each pass of the loop measures the time since the previous pass, which should be about
		/// 100 ms, and then waits up to 100 ms. Exceptions are logged instead of ending the
		/// process, and the finally block always signals m_TactThreadEvent so StopTactators can
		/// return.
		/// </summary>
		private void TactThreadFunc()
		{
			try
			{
				this.m_TactThreadEvent.Reset();
					while(m_TactatorActive)
					{
						// Zero means no previous pass is recorded, for example after StopTactators
						// cleared it; in that case only the baseline is stored.
						if(m_TactThreadTick > 0)
						{
							uint span = (uint) Environment.TickCount - this.m_TactThreadTick;

							this.CheckTactator(span, "Thread");
						}

						m_TactThreadTick = (uint) Environment.TickCount;
						lanvaria.Objects.Static.ApiEvent.WaitForEventCtrl(m_StopEvent, 100);
					}
			}
			catch(Exception wtf)
			{
				lanvaria.LogServer.Log.Write(wtf.ToString());
			}
			finally
			{
				lanvaria.LogServer.WatcherLog.Write("Tact", "Tactator Thread has exited");
				this.m_TactThreadEvent.Set();
			}
		}

		/// <summary>
		/// Example with g200: a span of 150 passes the first test but is under the 200 minimum, so
		/// it is dropped; a span of 1200 is logged with the MoreXXXX prefix. With None the minimum
		/// is uint.MaxValue, so nothing is logged. The prefixes are padded to one width so that the
		/// log lines align.
		/// </summary>
		private void CheckTactator(uint span, string src)
		{
			// Проверить
			// Если интревал равен 100 мс (т.е. метроном работает нормально), 
			// то ничего не записываем в лог

			// Если интревал отличается в большую сторону
			// Записываем в лог, но не чаще, чем установленный предел

			if(span > 120)
			{
				// Не записывать в лог, если значение меньше установленного предела
				if(span < m_TactatorMinLogValue) return;

				if(span > 5000)
				{
					lanvaria.LogServer.WatcherLog.Write("Tact", "MoreXXXXX. " + src + " period elapsed " + span.ToString() + " ms instead of 100 ms");
				}
				else if(span > 1000)
				{
					lanvaria.LogServer.WatcherLog.Write("Tact", "MoreXXXX.  " + src + " period elapsed " + span.ToString() + " ms instead of 100 ms");
				}
				else if(span > 500)
				{
					lanvaria.LogServer.WatcherLog.Write("Tact", "MoreXXX.   " + src + " period elapsed " + span.ToString() + " ms instead of 100 ms");
				}
				else if(span > 200)
				{
					lanvaria.LogServer.WatcherLog.Write("Tact", "MoreXX.    " + src + " period elapsed " + span.ToString() + " ms instead of 100 ms");
				}
				else if(span > 120)
				{
					lanvaria.LogServer.WatcherLog.Write("Tact", "MoreX.     " + src + " period elapsed " + span.ToString() + " ms instead of 100 ms");
				}
			}
		}

		/// <summary>
		/// Rereads the watcher settings from AppConfiguration. A missing or empty key leaves the
		/// resource and performance log types unchanged, but resets the trace, HAL and DbRemote
		/// flags to false. Numbers are parsed as double in the current culture, then truncated and
		/// clamped: "2.7" gives ProcessesAndActiveThreads, "9" gives ProcessesMin and "-3" gives
		/// None. Text that fails to parse changes nothing.
		/// </summary>
		public static void ReinitConfig()
		{
			string sDebugWatcherTrace = lanvaria.Classes.AppConfiguration.AppSettings["DEBUG_WatcherTrace"];
			if(sDebugWatcherTrace == null || sDebugWatcherTrace == String.Empty) sDebugWatcherTrace = "0";
			Watcher.bTraceLog = (sDebugWatcherTrace == "1");

			string sResLogType = lanvaria.Classes.AppConfiguration.AppSettings["WatcherResourceLogType"];
			if(sResLogType != null && sResLogType != String.Empty) 
			{
				// TryParse overwrites d through its out parameter either way; the enum is assigned
				// only in the success branch.
				double d = (double) (int)Watcher.m_ResourceLogType;
				if(Double.TryParse(sResLogType, System.Globalization.NumberStyles.Any, null, out d))
				{
					int rt = (int) d;
					if(rt > (int) Watcher.EResourceLogType.ProcessesMin) rt = (int) Watcher.EResourceLogType.ProcessesMin;
					if(rt < (int) Watcher.EResourceLogType.None) rt = (int) Watcher.EResourceLogType.None;
					m_ResourceLogType = (Watcher.EResourceLogType) rt;
				}
			}

			string sPerformanceCounterType = lanvaria.Classes.AppConfiguration.AppSettings["WatcherPerformanceCounterType"];
			if(sPerformanceCounterType != null && sPerformanceCounterType != String.Empty) 
			{
				double d = (double) (int)Watcher.m_PerformanceLogType;
				if(Double.TryParse(sPerformanceCounterType, System.Globalization.NumberStyles.Any, null, out d))
				{
					int rt = (int) d;
					if(rt > (int) Watcher.EPerformanceLogType.BasicAndCustom) rt = (int) Watcher.EPerformanceLogType.BasicAndCustom;
					if(rt < (int) Watcher.EPerformanceLogType.None) rt = (int) Watcher.EPerformanceLogType.None;
					m_PerformanceLogType = (Watcher.EPerformanceLogType) rt;
				}
			}

			// Any non-empty value other than "0" turns on the HALRemoteApp process report.
			string sHALSeparate = lanvaria.Classes.AppConfiguration.AppSettings["HALSeparate"];
			if(sHALSeparate == null || 
				sHALSeparate == String.Empty || 
				sHALSeparate == "0"
				)
			{
				Watcher.m_HALSeparate = false;
			}
			else
			{
				Watcher.m_HALSeparate = true;
			}

			// DbRemote processes are reported only when both settings are exactly "1".
			Watcher.m_DBRemote = false;
			if(AppConfiguration.AppSettings["UseDbRemote"] == "1" && 
				AppConfiguration.AppSettings["CheckStartDbRemote"] == "1")
			{
				Watcher.m_DBRemote = true;
			}
		}

		/// <summary>
		/// Enter a logical block of code to be watched
		/// Always on the same thread
		/// </summary>
		/// <returns>Zero, if something goes wrong, else depth (>0), attention: one!</returns>
		public static int Enter(string func, double timems)
		{
			try
			{
				// The thread id is the key for the whole stack, so the matching Exit must run on
				// the same thread to find it.
				int handle = Utils.GetCurrentThreadId();
				string threadname = "";
				threadname = System.Threading.Thread.CurrentThread.Name;
				
				CThreadWatch thr = null;
				// Only the current thread ever adds or removes its own key, which is why this
				// Contains check can sit outside the lock.
				if(m_ThreadHash.Contains(handle))
				{
					thr = m_ThreadHash[handle] as CThreadWatch;
				}
				else
				{
					thr = new CThreadWatch(handle, threadname);
					lock(m_ThreadHash.SyncRoot)
					{
						// Добавить в список
						m_ThreadHash.Add(handle, thr);
					}
				}

				// Depth after the push; 1 means this is the thread's outermost watched call.
				int retval = thr.EnterFunc(func, timems);

				if(bTraceLog)
				{
				// Outermost calls on the thread named RemoteDevice are left out of the trace; its
				// deeper calls are still traced.
				if(threadname != "RemoteDevice" || retval != 1)
				{
					WatcherTraceLog.Write("'" + threadname + "'",
						String.Format("--> {0}  {1} {2} ms",
						retval.ToString(),
						func,
						timems.ToString()
						)
					);
				}
				}
				return retval;
			}
			catch(System.Threading.ThreadAbortException t)
			{
				// Returning 0 makes the matching Exit a no-op, because Exit ignores indexes of
				// zero or below.
				return 0;
			}
			catch(System.Exception wtf)
			{
				lanvaria.LogServer.Log.Write("Watcher", wtf.ToString());
				return 0;
			}
		}



		public static void Exit(int index)
		{
			// Covers the 0 that Enter returns when it fails.
			if(index <= 0) return;
			try
			{
				int handle = Utils.GetCurrentThreadId();
				CThreadWatch thr = null;
				string threadname;

				if(m_ThreadHash.Contains(handle))
				{
					thr = m_ThreadHash[handle] as CThreadWatch;
					// Trims the stack back to depth index - 1.
					thr.ExitFunc(index);

					if(bTraceLog)
					{
						threadname = "";
						threadname = System.Threading.Thread.CurrentThread.Name;

						if(threadname != "RemoteDevice" || index != 1)
						{
							WatcherTraceLog.Write(handle.ToString(),
								String.Format("<-- {0}", index));
						}
					}

					// Leaving the outermost call drops the thread's whole record. The next Enter
					// on this thread then creates a new CThreadWatch with the thread's current
					// name.
					if(index == 1)
					{
						lock(m_ThreadHash.SyncRoot)
						{
							m_ThreadHash.Remove(handle);
						}
					}
				}
				else
				{
					// Reached when Exit finds no record for the thread, for example on a second
					// Exit(1) or on an Exit called from a different thread than its Enter.
					string msg = "Попытка удалить ключ для незарегистрированного потока";
					lanvaria.LogServer.WatcherLog.Write("Error.  threadhandle: '" + handle.ToString("00000") + "', threadname: '" + System.Threading.Thread.CurrentThread.Name + "'", msg);
				}
			}
			catch(System.Threading.ThreadAbortException t)
			{
			}
			catch(Exception wtf)
			{
				lanvaria.LogServer.Log.Write("Watcher", wtf.ToString());
			}
		}



		/// <summary>
		/// Latest counts pushed in by ResourceCounter through ResourceCounter_OnWatcher. They are
		/// printed as tmr, evt and thr in the resource log line.
		/// </summary>
		public class CLocalResourceUsage 
		{
			public int CountTimers;
			public int CountEvents;
			public int CountThreads;
			public int CountActiveThreads;
		}
		private CLocalResourceUsage m_LocalResources = new CLocalResourceUsage();

		/// <summary>
		/// Single instance behind the static API; each call to Init replaces it.
		/// </summary>
		private static Watcher m_w = null;
		/// <summary>
		/// Turns on the per-call Enter/Exit trace log; set from the DEBUG_WatcherTrace setting.
		/// </summary>
		private static bool bTraceLog = false;

		/// <summary>
		/// Stops the previous instance's watch timer before replacing the instance, because
		/// WatchTimer is static and the new constructor overwrites it. The configuration is read
		/// after the instance exists.
		/// </summary>
		public static void Init()
		{
			if(m_w != null)
			{
				m_w.StopTimer();
			}
			m_w = new Watcher();
			m_w.InitTactators();

			ResourceCounter.CleanupEvents();
			ResourceCounter.OnWatcher += new lanvaria.Objects.CommonHandler(ResourceCounter_OnWatcher);

			ReinitConfig();
		}

		/// <summary>
		/// Sets m_IsFinishing, which makes PrintAllToLog return without output, and stops the watch
		/// timer.
		/// </summary>
		public static void Finish()
		{
			m_IsFinishing = true;
			if(m_w != null)
			{
				m_w.StopTimer();
			}
		}

		/// <summary>
		/// Does nothing before Init. The tactators start only when TactatorLogType is not None.
		/// </summary>
		public static void Start()
		{
			if(m_w != null)
			{
				m_w.StartTimer();

				if(m_TactatorLogType != ETactatorLogType.None)
				{
					// Запускать потоки, считающие метроном, 
					// только если необходимо
					m_w.StartTactators();
				}
			}
		}

		/// <summary>
		/// HALRemoteApp запускается отдельно
		/// </summary>
		private static bool m_HALSeparate = false;
		/// <summary>
		/// Запускается DbRemote
		/// </summary>
		private static bool m_DBRemote = false;

		public enum EResourceLogType
		{
			None = 0,
			ProcessesSec = 1, 
			ProcessesAndActiveThreads = 2,
			ProcessesAndAllThreads = 3,
			ProcessesMin = 4
		};
		/// <summary>
		/// The default ProcessesMin logs resources once every 60 watch passes.
		/// </summary>
		private static EResourceLogType m_ResourceLogType = EResourceLogType.ProcessesMin;
		/// <summary>
		/// Тип мониторинга ресурсов процессов и потоков
		/// </summary>
		public static Watcher.EResourceLogType ResourceLogType
		{
			set 
			{
				m_ResourceLogType = value;
			}
			get 
			{
				return m_ResourceLogType;
			}
		}

		public enum EPerformanceLogType
		{
			None = 0,
			Basic = 1,
			Custom = 2,
			BasicAndCustom = 3
		};
		private static EPerformanceLogType m_PerformanceLogType = EPerformanceLogType.None;
		/// <summary>
		/// Тип мониторинга Performance Counter's
		/// </summary>
		public static Watcher.EPerformanceLogType PerformanceLogType
		{
			get
			{
				return m_PerformanceLogType;
			}
			set 
			{
				m_PerformanceLogType = value;
			}
		}

		/// <summary>
		/// Static, although the instance constructor creates it; each new Watcher replaces it.
		/// </summary>
		private static System.Timers.Timer WatchTimer = null;

		/// <summary>
		/// Tick of the last watch pass that got past the throttle; 0 until the first such pass.
		/// </summary>
		private volatile uint m_WatcherLastTick = 0;
		/// <summary>
		/// The 1000 ms timer is created stopped, and only StartTimer starts it.
		/// </summary>
		private Watcher()
		{
			WatchTimer = new System.Timers.Timer(1000);
			WatchTimer.Elapsed += new ElapsedEventHandler(WatchTimer_Elapsed);

			int pcount = 1;

			// Counts the position of the highest set bit of the affinity mask: 0x0F gives 4 and
			// 0x05 gives 3. A mask with the sign bit set ends the loop at once, and Math.Max turns
			// the resulting 0 into 1.
			System.IntPtr ptr = System.Diagnostics.Process.GetCurrentProcess().ProcessorAffinity;
			Int64 value = ptr.ToInt64();
			pcount = 0;
			while(value > 0)
			{
				value = value >> 1;
				pcount++;
			}
			m_ProcCount = Math.Max(pcount, 1);
			lanvaria.LogServer.Log.Write(String.Format("Found {0} logical processors (cores)", m_ProcCount));

		}

		/// <summary>
		/// Watch passes since the last resource log; compared against 1 or 60.
		/// </summary>
		private volatile int WatchTicks;
		private void StartTimer()
		{
			if(WatchTimer != null)
			{
				WatchTimer.Start();
			}
		}

		private void StopTimer()
		{
			if(WatchTimer != null) WatchTimer.Stop();
		}

		/// <summary>
		/// Stops and disposes the shared WatchTimer and sets it to null, after which StartTimer and
		/// StopTimer do nothing.
		/// </summary>
		private void Close()
		{
			if(WatchTimer != null)
			{
				WatchTimer.Stop();
				WatchTimer.Close();
				WatchTimer.Dispose();
				WatchTimer = null;
			}
		}

		private volatile uint m_LastTick = 0;	// Время в тиках последней записи состояния проц/потоков

		/// <summary>
		/// Lets only one of several overlapping timer callbacks claim a pass.
		/// </summary>
		private object m_FilterLock = new object();
		/// <summary>
		/// Runs once per second on a pool thread. After the throttle, it reports calls that have
		/// run past their timeouts, then, if resource logging is on, builds and writes one combined
		/// log entry.
		/// </summary>
		private void WatchTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			uint tickfirst = (uint) Environment.TickCount;
			uint elapsedfirst = tickfirst - this.m_WatcherLastTick;
			// A cheap check without the lock, so most early or overlapping callbacks return
			// without contending for m_FilterLock.
			if(elapsedfirst < 800) return;
			// If the unsigned difference is above Int32.MaxValue and the last tick has been set,
			// the last tick is ahead of now, which comes from wraparound or a stale value. That run
			// is skipped. A zero last tick means no run has happened yet.
			if(elapsedfirst > Int32.MaxValue && this.m_WatcherLastTick != 0) return;

			try
			{
				uint tick;
				uint elapsed;
				// Rechecked under the lock with a fresh tick, so that two overlapping callbacks
				// cannot both pass. The test against m_LastTick also keeps a pass from starting
				// less than 800 ms after a resource log.
				lock(this.m_FilterLock)
				{
					tick = (uint) Environment.TickCount;
					elapsed = tick - this.m_WatcherLastTick;
					if(elapsed < 800) return;
					if(elapsed > Int32.MaxValue && this.m_WatcherLastTick != 0) return;
					if(tick - this.m_LastTick < 800) return;
					this.m_WatcherLastTick = tick;
				}

				// Вывести список потоков и больших вызовов
				CThreadWatch[] wa;
				// Copies the records so that the loop below runs without holding the table lock
				// while it writes logs.
				lock(m_ThreadHash.SyncRoot)
				{
					wa = new CThreadWatch[m_ThreadHash.Count];
					m_ThreadHash.Values.CopyTo(wa, 0);
				}

				for(int i = 0; i < wa.Length; i++)
				{
					CThreadWatch thr = wa[i];

					// Проверить, что выполняется долго

					CThreadFuncCall fc = null;
					// Only the innermost open call is inspected; outer calls are checked once the
					// calls inside them have exited.
					lock(thr.FunctionStack.SyncRoot)
					{
						if(thr.FunctionStack.Count > 0)
							fc = thr.FunctionStack[thr.FunctionStack.Count - 1] as CThreadFuncCall;
					}

					if(fc != null)
					{
						// Timeouts of 3600000 ms or more are never reported, and each call is
						// reported at most once. Example: with a TimeOut of 2000, a StartTick of
						// 10000 and a current tick of 12500, elapse is 2500, so the whole thread
						// stack is written and AlreadyLogged is set.
						if(fc.TimeOut < 3600000 && !fc.AlreadyLogged)
						{
							uint elapse = tick - fc.StartTick;
							if(elapse > (uint) fc.TimeOut)
							{
								fc.AlreadyLogged = true;
								thr.WriteLog();
							}
						}
					}
				}

				// The timeout checks above run regardless of this setting.
				if(m_ResourceLogType == EResourceLogType.None) return;

				WatchTicks++;
				int logevery = 1;
				// With the one-second timer, ProcessesMin logs about once a minute, and every
				// other type logs on every pass.
				if(m_ResourceLogType == EResourceLogType.ProcessesMin)
					logevery = 60;

				if(WatchTicks >= logevery)
				{
					StringBuilder msg = new StringBuilder();
					// Starting on a new line lines up the main process block with the per-process
					// blocks that follow.
					if(m_HALSeparate || m_DBRemote)
						msg.Append("\r\n\t");
					// Failures while reading process data are swallowed, so the rest of the
					// message is still written.
					try
					{
						Process prmain = Process.GetCurrentProcess();
						msg.Append(" --> SERVERSVC.");

						msg.Append(this.GetMemoryString(prmain));
						msg.Append(this.GetHandlesString(prmain));

						if(m_LocalResources != null)
						{
							msg.Append(" (");
							msg.Append(String.Format("tmr={0}, ", m_LocalResources.CountTimers));
							msg.Append(String.Format("evt={0}, ", m_LocalResources.CountEvents));
							msg.Append(String.Format("thr={0}/{1}", m_LocalResources.CountThreads, m_LocalResources.CountActiveThreads));
							msg.Append(")");
						}

						msg.Append(this.GetProcessString(prmain));
					}
					catch{}


					if(m_HALSeparate)
					{
						try
						{
							// Every running process with this name is reported, numbered by its
							// position in the returned array.
							Process[] pa = Process.GetProcessesByName("lanvaria.HALRemoteApp");
							for(int i = 0; i < pa.Length; i++)
							{
								Process pr = pa[i];
								msg.Append("\r\n");
								msg.Append(String.Format("\t --> HALREMOTE({0}).", i));

								msg.Append(this.GetMemoryString(pr));
								msg.Append(this.GetHandlesString(pr));
								msg.Append(this.GetProcessString(pr));
							}
						}
						catch{}
					}
					if(m_DBRemote)
					{
						try
						{
							Process[] pa = Process.GetProcessesByName("lanvaria.DbRemoteService");
							for(int i = 0; i < pa.Length; i++)
							{
								Process pr = pa[i];
								msg.Append("\r\n");
								msg.Append(String.Format("\t --> DBREMOTE({0}).", i));

								msg.Append(this.GetMemoryString(pr));
								msg.Append(this.GetHandlesString(pr));
								msg.Append(this.GetProcessString(pr));
							}
						}
						catch{}
					}

					if(m_PerformanceLogType != EPerformanceLogType.None)
					{
						try
						{
							msg.Append("\r\n");
							msg.Append("\t --> PERFORMANCE.\r\n");
							msg.Append(this.GetPerformanceString());
						}
						catch{}
					}

					// Recorded after the message is built; both the throttle and
					// GetProcessThreadString measure from this value.
					m_LastTick = (uint) Environment.TickCount;
					WatcherLog.Write("timer", String.Format("tick {0} - {1}.{2}", tick, m_LastTick, msg));

					WatchTicks = 0;
				}
			}
			catch(System.Exception wtf)
			{
				lanvaria.LogServer.Log.Write(wtf.ToString());
			}
		}

		/// <summary>
		/// Previous CPU sample for each process id, stored as {tick, total ticks, user ticks}.
		/// </summary>
		private Hashtable m_ProcValues = new Hashtable();
		/// <summary>
		/// Previous CPU sample for each OS thread id, stored as {tick, total ticks, user ticks,
		/// start time ticks}.
		/// </summary>
		private Hashtable m_ThreadValues = new Hashtable();

		/// <summary>
		/// Cache of created PerformanceCounter objects, keyed by "category|counter|instance".
		/// </summary>
		private Hashtable m_PerfHash = new Hashtable();

		/// <summary>
		/// Проверить ресурсы
		/// </summary>
		private static void ResourceCounter_OnWatcher(object[] param)
		{
			// Expects boxed ints in the order timers, events, threads and, optionally, active
			// threads; without a fourth value the previous active count is kept. It uses m_w,
			// which Init sets before subscribing this handler.
			if(Watcher.ResourceLogType != EResourceLogType.None)
			{
				CLocalResourceUsage res = m_w.m_LocalResources;
				if(res != null)
				{
					res.CountTimers = (int) param[0];
					res.CountEvents = (int) param[1];
					res.CountThreads = (int) param[2];
					if(param.Length > 3)
						res.CountActiveThreads = (int) param[3];
				}
			}
		}

		/// <summary>
		/// Values are in kilobytes; a working set of 52428800 bytes shows as used=51200.
		/// </summary>
		private string GetMemoryString(System.Diagnostics.Process p)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(" Mem,Kb:");
			sb.Append(String.Format(" used={0},", p.WorkingSet64 / 1024));
			sb.Append(String.Format(" peak={0},", p.PeakWorkingSet64 / 1024));
			sb.Append(String.Format(" virt={0}.", p.VirtualMemorySize64 / 1024));
			return sb.ToString();
		}

		private string GetHandlesString(System.Diagnostics.Process p)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(" Handles:");
			sb.Append(String.Format("{0}.", p.HandleCount));
			sb.Append(" Threads:");
			sb.Append(String.Format("{0}.", p.Threads.Count));
			return sb.ToString();
		}

		private int m_ProcCount = 1;
		/// <summary>
		/// Количество логических процессоров
		/// </summary>
		public static int ProcCount
		{
			// Reads and writes the instance, so it needs Init. Setting it changes the divisor for
			// all later CPU usage percentages.
			get {return m_w.m_ProcCount;}
			set {m_w.m_ProcCount = value;}
		}

		/// <summary>
		/// Computes CPU usage since this process's previous sample; the first call for a process id
		/// only stores a baseline. TotalProcessorTime ticks are 100 ns and elapsed is in ms, so
		/// ticks / ms / 100 is the percentage of one core, which is then divided across the cores.
		/// Example: 5000000 ticks over 1000 ms gives 50%, or 25% when m_ProcCount is 2.
		/// </summary>
		private string GetProcessString(System.Diagnostics.Process p)
		{
			DateTime dtnow = DateTime.Now;
			uint now = (uint) Environment.TickCount;

			ulong ticksTot = (ulong) p.TotalProcessorTime.Ticks;
			ulong ticksUser = (ulong) p.UserProcessorTime.Ticks;

			object[] pvals = this.m_ProcValues[p.Id] as object[];
			if(pvals == null)
			{
				this.m_ProcValues[p.Id] = new object[] {now, ticksTot, ticksUser};
				return " Proc: waiting for stat";
			}

			uint lastTick = (uint) pvals[0];
			ulong lastTicksTot = (ulong) pvals[1];
			ulong lastTicksUser = (ulong) pvals[2];

			uint elapsed = now - lastTick;
			ulong ticksElapsedTot  = ticksTot - lastTicksTot;
			ulong ticksElapsedUser = ticksUser - lastTicksUser;
			double usage = 0;
			double usageUser = 0;
			if(elapsed > 0)
			{
				// Usage/Sec = ((TotalProcessorTime1-TotalProcessorTime0)*100)/Elapsed
				usage = ((double) ticksElapsedTot / (double) elapsed) / (double) 100;
				usage /= m_ProcCount;

				usageUser = ((double) ticksElapsedUser / (double) elapsed) / (double) 100;
				usageUser /= m_ProcCount;
			}

			// Values above 500% also write their raw inputs to the err log for diagnosis; the
			// value is still reported.
			if(usage > 500)
			{
				WatcherLog.Write("err", String.Format(
					"pr={7}, tperc={6}... ttime={0}, ptime={1}... tnow={2}, tlast={3}... now={4}, last={5}...",
					ticksElapsedTot, elapsed, ticksTot, lastTicksTot, now, lastTick, usage, p.Id));
			}

			// Обновить значения
			this.m_ProcValues[p.Id] = new object[] {now, ticksTot, ticksUser};

			StringBuilder sb = new StringBuilder();
			if(elapsed > 0)
			{
				sb.Append(" ProcUsage:");
				sb.Append(String.Format(" {0:0.0}% ({1:0.0}%)", usage, usageUser));
			}
			// The thread breakdown is added only for the two thread log types.
			switch(m_ResourceLogType)
			{
				case EResourceLogType.ProcessesAndActiveThreads:
				case EResourceLogType.ProcessesAndAllThreads:
					sb.Append(String.Format("\r\n{0}", this.GetProcessThreadString(p)));
					break;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Computes per-thread CPU usage since the last resource log, using the same tick
		/// arithmetic as GetProcessString.
		/// </summary>
		private string GetProcessThreadString(System.Diagnostics.Process p)
		{
			// Samples older than five log intervals are discarded, with the limit capped at 65000
			// ms. Example: a log 10000 ms ago gives a limit of 50000; a log 60000 ms ago gives
			// 300000, which is capped to 65000.
			uint maxelapsed = 5 * ((uint) Environment.TickCount - this.m_LastTick);
			maxelapsed = (uint) Math.Min(65000, (int) maxelapsed);

			// Строить потоки в порядке убывания нагрузки на ядро
			// использовать сортированный список
			ArrayList al = new ArrayList();

			for(int i = 0; i < p.Threads.Count; i++)
			{
				ProcessThread th = p.Threads[i];

				int thid = th.Id;

				DateTime dtnow = DateTime.Now;
				uint now = (uint) Environment.TickCount;

				System.TimeSpan pTPT = th.TotalProcessorTime;
				ulong ticksTot = (ulong) pTPT.Ticks;

				System.TimeSpan pUPT = th.UserProcessorTime;
				ulong ticksUser = (ulong) pUPT.Ticks;

				DateTime pST = th.StartTime;
				ulong timeStart = (ulong) pST.Ticks;

				uint lastTick = this.m_LastTick;
				ulong lastTicksTot = 0;
				ulong lastTicksUser = 0;
				ulong lastStart = 0;

				// A thread with no stored sample is measured from m_LastTick with zero prior CPU
				// time, so all the CPU time it has used counts toward this interval. Before the
				// first resource log, while m_LastTick is 0, such a thread only gets a baseline.
				object[] lastvals = this.m_ThreadValues[thid] as object[];
				if(lastvals != null)
				{
					lastTick = (uint) lastvals[0];
					lastTicksTot = (ulong) lastvals[1];
					lastTicksUser = (ulong) lastvals[2];
					lastStart = (ulong) lastvals[3];
				}
				else if(this.m_LastTick == 0)
				{
					this.m_ThreadValues[thid] = new object[] {now, ticksTot, ticksUser, timeStart};
					continue;
				}

				uint elapsed = now - lastTick;
				ulong ticksElapsedTot  = ticksTot - lastTicksTot;
				ulong ticksElapsedUser  = ticksUser - lastTicksUser;

				// Обновить значения
				this.m_ThreadValues[thid] = new object[] {now, ticksTot, ticksUser, timeStart};

				double usage = 0;
				double usageUser = 0;
				if(elapsed > 0)
				{
					usage = ((double) ticksElapsedTot / (double) elapsed) / (double) 100;
					usage /= m_ProcCount;

					usageUser = ((double) ticksElapsedUser / (double) elapsed) / (double) 100;
					usageUser /= m_ProcCount;
				}

				// Skips samples whose CPU counters went backwards, for example when a new thread
				// reuses an id, and samples older than maxelapsed.
				if(ticksTot >= lastTicksTot &&
					ticksUser >= lastTicksUser &&
					elapsed <= maxelapsed)
				{
					if(usage > 500)
					{
						WatcherLog.Write("err", String.Format(
							"th={9}, tperc={6}... ttime={0}, ptime={1}... tnow={2}, tlast={3}... now={4}, last={5}... tstart={7}, lstart={8}",
							ticksElapsedTot, elapsed, ticksTot, lastTicksTot, now, lastTick, usage, timeStart, lastStart, thid));
					}
	
					// A zero interval has no defined rate, so the thread is left out of the list.
					if(elapsed != 0)
					{
						CThreadProcTime ptt = new CThreadProcTime();
						ptt.m_ProcessThread = th;
						ptt.m_Total = usage;
						ptt.m_User = usageUser;
						al.Add(ptt);
					}
				}
			}
			// Отсортировать
			al.Sort();
			// Вывести
			StringBuilder sb = new StringBuilder();
			sb.Append(String.Format("\t\t Threads (total: {0}):\r\n", p.Threads.Count));
			// The sort is ascending by total usage, so walking backwards prints the busiest thread
			// first.
			for(int i = al.Count - 1; i >= 0; i--)
			{
				CThreadProcTime ptt = al[i] as CThreadProcTime;
				ProcessThread th = ptt.m_ProcessThread;
				double usage = ptt.m_Total;
				double usageUser = ptt.m_User;
				// Фильтр для 2-x: оставлять потоки, превысившие границу
				if(m_ResourceLogType == EResourceLogType.ProcessesAndActiveThreads)
				{
					// Drops threads at or below about 0.1% total usage.
					if(usage <= 0.10000000149011612)
						continue;
				}

				int procid = th.Id;
				int procprior = th.CurrentPriority;
				ThreadPriorityLevel procprclevel = th.PriorityLevel;
				System.Diagnostics.ThreadState procthreadstate = th.ThreadState;

				sb.Append("\t   \t");
				sb.Append(procid.ToString());
				sb.Append("  \t");

				sb.Append(String.Format("{0:0.0}% ({1:0.0}%) \t", usage, usageUser));

				sb.Append(String.Format("prior: {0}\t", procprior.ToString()));
				sb.Append(String.Format("{0}, {1}", procprclevel.ToString(), procthreadstate.ToString()));
				// Marks the thread whose id matches Utils.GetCurrentThreadId() for the thread that
				// is building this report.
				if(procid == Utils.GetCurrentThreadId())
				{
					sb.Append("\t(*)");
				}
				sb.Append("\r\n");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Sorts thread samples by total usage. A comparison with any other type counts as equal.
		/// </summary>
		private class CThreadProcTime : IComparable 
		{
			public System.Diagnostics.ProcessThread m_ProcessThread;
			public double m_Total;
			public double m_User;

			#region IComparable Members

			public int CompareTo(object obj)
			{
				if(obj is CThreadProcTime)
				{
					return this.m_Total.CompareTo((obj as CThreadProcTime).m_Total);
				}
				return 0;
			}

			#endregion
		}



		/// <summary>
		/// Creates only counters that exist. A missing counter returns null and, since it is not
		/// cached, is looked up again on the next report. An empty instance name skips the instance
		/// check for single-instance categories.
		/// </summary>
		private PerformanceCounter GetPerformanceCounter(string catname, string cntname, string instname)
		{
			string key = String.Format("{0}|{1}|{2}", catname, cntname, instname);
			PerformanceCounter pc = m_PerfHash[key] as PerformanceCounter;
			if(pc == null)
			{
				if(PerformanceCounterCategory.CounterExists(cntname, catname))
				{
					if(instname == "" || PerformanceCounterCategory.InstanceExists(instname, catname))
					{
						pc = new PerformanceCounter(catname, cntname, instname);
						m_PerfHash[key] = pc;
					}
				}
			}
			return pc;
		}

		private string GetPerformanceString()
		{
			ArrayList pca = new ArrayList();
			string catname = "";
			string cntname = "";
			string instname = "";
			switch(m_PerformanceLogType)
			{
				case EPerformanceLogType.Basic:
				case EPerformanceLogType.BasicAndCustom:
				{
					catname = "Processor";
					cntname = "% Processor Time";
					instname = "_Total";
					PerformanceCounter p1 = this.GetPerformanceCounter(catname, cntname, instname);
					if(p1 != null) pca.Add(p1);
			
					catname = "Memory";
					cntname = "Available MBytes";
					instname = "";
					PerformanceCounter p2 = this.GetPerformanceCounter(catname, cntname, instname);
					if(p2 != null) pca.Add(p2);

					catname = "PhysicalDisk";
					cntname = "Current Disk Queue Length";
					instname = "_Total";
					PerformanceCounter p3 = this.GetPerformanceCounter(catname, cntname, instname);
					if(p3 != null) pca.Add(p3);

					catname = "Paging File";
					cntname = "% Usage";
					instname = "_Total";
					PerformanceCounter p4 = this.GetPerformanceCounter(catname, cntname, instname);
					if(p4 != null) pca.Add(p4);

					break;
				}
			}
			switch(m_PerformanceLogType)
			{
				case EPerformanceLogType.Custom:
				case EPerformanceLogType.BasicAndCustom:
				{
					// The scan continues until 10 consecutive keys are missing, because each key
					// found moves the limit to 10 past it. Example: with keys 0, 5 and 14 set, the
					// limits become 10, 15 and 24, so keys up to 23 are read. With only keys 0 and
					// 12 set, the scan stops at 10 and key 12 is never read.
					for(int i = 0, count = 10; i < count; i++)
					{
						string key = String.Format("PerformanceCounter{0}", i);
						string conf = AppConfiguration.AppSettings[key];
						if(conf != null && conf != String.Empty)
						{
							string[] vals = conf.Split('|');
							// A field missing from a value keeps whatever the previous counter
							// used. For example, "Memory|Available MBytes" read after the Basic
							// set keeps the instance name "_Total".
							if(vals.Length > 0) catname = vals[0];
							if(vals.Length > 1) cntname = vals[1];
							if(vals.Length > 2) instname = vals[2];

							PerformanceCounter pc = this.GetPerformanceCounter(catname, cntname, instname);
							if(pc != null) pca.Add(pc);

							count = 10 + i;
						}
					}
					break;
				}
			}

			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < pca.Count; i++)
			{
				PerformanceCounter pc = pca[i] as PerformanceCounter;
				// For rate counters such as % Processor Time, NextValue returns 0 on a counter's
				// first read. Caching the counters makes later reads return the rate since the
				// previous report.
				float counterval = pc.NextValue();
				sb.Append(String.Format("\t\t{0:0.##} ({1}|{2}|{3})\r\n", counterval, pc.CategoryName, pc.CounterName, pc.InstanceName));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Lists every performance counter category with its counters and instance names, which
		/// supplies the category, counter and instance values for the PerformanceCounterN settings.
		/// </summary>
		public static string GetAvailablePerformanceCounters()
		{
			StringBuilder sb = new StringBuilder();
			PerformanceCounterCategory[] pcca = PerformanceCounterCategory.GetCategories();
			foreach(PerformanceCounterCategory pcc in pcca)
			{
				sb.Append(String.Format("\t{0}\r\n", pcc.CategoryName));

				// Все экземпляры объекта одинаковы
				string[] namesinst = pcc.GetInstanceNames();
				if(namesinst.Length > 0)
				{
					sb.Append("\t\tCounters:");
					PerformanceCounter[] pcca2 = pcc.GetCounters(namesinst[0]);
					foreach(PerformanceCounter pc2 in pcca2)
					{
						sb.Append(String.Format("\t\t\t{0}\r\n", pc2.CounterName));
					}

					sb.Append("\t\tInstances:");
					for(int i = 0; i < namesinst.Length; i++)
					{
						string instname = namesinst[i];
						sb.Append(String.Format("\t\t\t{0}\r\n", instname));
					}
				}
				else
				{
					// Этот объект не существует в разрезе экземпляров
					sb.Append("\t\tCounters:");
					PerformanceCounter[] pcca2 = pcc.GetCounters();
					foreach(PerformanceCounter pc2 in pcca2)
					{
						sb.Append(String.Format("\t\t\t{0}\r\n", pc2.CounterName));
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Maps thread ids to CThreadWatch records. The synchronized wrapper guards single
		/// operations, while the SyncRoot locks cover Add, Remove and the snapshot copies.
		/// </summary>
		private static Hashtable m_ThreadHash = Hashtable.Synchronized(new Hashtable(300));

		public enum EPrintMemoryMap 
		{
			None = 0,
			m5 = 5, m10 = 10, m30 = 30,
			h1 = 60, h6 = 360
		}
		/// <summary>
		/// Set by Finish; within this class only PrintAllToLog checks it.
		/// </summary>
		public static bool m_IsFinishing = false;

		/// <summary>
		/// Напечатать себя и всё подряд в системный лог
		/// </summary>
		public static void PrintAllToLog()
		{
			if(Watcher.m_IsFinishing) return;
			try
			{
				// Takes the same snapshot as the watch timer, but prints every thread's full stack
				// from its outermost call, whatever the timeouts.
				CThreadWatch[] wa;
				lock(m_ThreadHash.SyncRoot)
				{
					wa = new CThreadWatch[m_ThreadHash.Count];
					m_ThreadHash.Values.CopyTo(wa, 0);
				}
				
				StringBuilder sb = new StringBuilder();
				sb.Append(String.Format("FULL TRACE REQUESTED. Registered thread count: {0}\n", wa.Length));

				for(int i = 0; i < wa.Length; i++)
				{
					CThreadWatch thr = wa[i];
					sb.Append(String.Format("Thread handle: {0}, name: {1}\n",
						thr.Handle, thr.Name)
						);

					try
					{
						// The stack is read without its lock. The nested try blocks mean an entry
						// that fails to format costs only that line or that thread, and the report
						// is still written.
						for(int j = 0; j < thr.FunctionStack.Count; j++)
						{
							try
							{
								CThreadFuncCall fc = (thr.FunctionStack[j] as CThreadFuncCall);
								sb.Append(String.Format("{0},  {1} ({2}),  {3} ms\n",
									fc.FuncDescription,
									fc.StartDateTime.ToString("HH:mm:ss:fff"),
									fc.StartTick,
									fc.TimeOut.ToString()
									)
									);
							}
							catch(System.Exception wtf)
							{
								sb.Append("exception on adding element");
								lanvaria.LogServer.Log.Write("Watcher", wtf.ToString());
							}
						}
					}
					catch(System.Exception wtf)
					{
						lanvaria.LogServer.Log.Write("Watcher", wtf.ToString());
					}
					sb.Append("\n");
						
				}
				sb.Append("End\n");
				WatcherLog.Write("requested", sb.ToString());
			}
			catch(System.Exception wtf)
			{
				lanvaria.LogServer.Log.Write("Watcher", wtf.ToString());
			}
		}
	}
}
