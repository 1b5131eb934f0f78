/*
 * Limits how many delegates run at once: MyThreadPoolBlocking gives each call to a reusable worker
 * while fewer than MaxThreadCount are busy and otherwise queues it, while MyThreadPoolBasic passes
 * calls straight to the .NET ThreadPool. In the blocking pool a worker moves between a free queue,
 * a busy set and a paused queue, all changed under one lock. StartThread takes a free worker
 * first, then a paused or new one, and only then queues the task. Each worker runs its delegate on
 * a dedicated thread, the .NET ThreadPool or an external IThreadPool. When the delegate ends, the
 * worker calls back into ThreadFinal, which retires it if the pool is over the limit, gives it the
 * next queued task, or returns it to the free queue.
 */
using System;
using System.Threading;
using System.Collections;

namespace lanvaria.Service.ThreadPools
{
	public class MyThreadPoolBlocking : IThreadPool, IDisposable
	{
		#region static methods

		public enum ThreadInstanceMode
		{
			ThreadInstance = 1,
			ExternalPool = 2,
			DefaultThreadPool = 3
		}

		/// <summary>
		/// Each worker here owns a dedicated background thread. disposeOnMinimize chooses whether a
		/// worker that finishes while the pool is over the limit is disposed or kept paused for
		/// reuse.
		/// </summary>
		public static MyThreadPoolBlocking CreatePool_ThreadInstances
            (int initialMaxThreadCount, bool disposeOnMinimize, Action<string> logHandler)
		{ return CreatePool(ThreadInstanceMode.ThreadInstance, null, disposeOnMinimize, initialMaxThreadCount, logHandler); }

		public static MyThreadPoolBlocking CreatePool_DefaultThreadPool
            (int initialMaxThreadCount, Action<string> logHandler)
		{ return CreatePool(ThreadInstanceMode.DefaultThreadPool, null, true, initialMaxThreadCount, logHandler); }

		public static MyThreadPoolBlocking CreatePool_ExtThreadPool
            (IThreadPool extPool, int initialMaxThreadCount, Action<string> logHandler)
		{ return CreatePool(ThreadInstanceMode.ExternalPool, extPool, true, initialMaxThreadCount, logHandler); }

		/// <summary>
		/// Checks the limit and picks a constructor by mode. ThreadInstance mode alone is capped at
		/// 1000. A mode value outside the enum matches no case and returns null.
		/// </summary>
		public static MyThreadPoolBlocking CreatePool
            (ThreadInstanceMode mode, IThreadPool extPool, bool disposeOnMinimize, int initialMaxThreadCount, Action<string> logHandler)
		{
			if (initialMaxThreadCount < 1)
			{ throw new ArgumentOutOfRangeException("Minimal value for MaxThreadCount should be 1"); }

			MyThreadPoolBlocking result = null;

			switch (mode)
			{
				case ThreadInstanceMode.ThreadInstance:
					if (initialMaxThreadCount > 1000)
					{ throw new ArgumentOutOfRangeException("Maximal value for MaxThreadCount should be 1000"); }
					result = new MyThreadPoolBlocking(mode, disposeOnMinimize, initialMaxThreadCount, logHandler);
					break;

				case ThreadInstanceMode.DefaultThreadPool:
					// Pool-backed workers own no thread, so disposeOnMinimize is ignored and
					// always taken as true.
					result = new MyThreadPoolBlocking(mode, true, initialMaxThreadCount, logHandler);
					break;

				case ThreadInstanceMode.ExternalPool:
					if (extPool == null)
					{ throw new ArgumentException("extPool cannot be null when using ExternalPool mode"); }
					result = new MyThreadPoolBlocking(extPool, initialMaxThreadCount, logHandler);
					break;
			}

			return result;
		}

		#endregion

		/// <summary>
		/// May be null; Log swallows any exception it throws.
		/// </summary>
		public Action<string> LogInvoker;

		ThreadInstanceMode m_Mode = ThreadInstanceMode.DefaultThreadPool;
		IThreadPool m_ExtPool;
		object m_Lock = new Object();

		private Action<string> m_LogHandler = null;
		/// <summary>
		/// Created once in the constructor and shared by every worker that CreateNewThread builds.
		/// </summary>
		private Action<CachedThread> m_ThreadFinalHandler = null;

		/// <summary>
		/// Free holds idle workers that count against the limit. Paused holds idle workers that
		/// don't count and are reused before new ones are made. Used is the busy set, keyed by the
		/// worker itself, so the indexer never adds a duplicate. Tasks holds start infos that are
		/// waiting for a worker.
		/// </summary>
		private Queue m_PoolFree = Queue.Synchronized(new Queue());
		private Queue m_PoolPaused = Queue.Synchronized(new Queue());
		private Hashtable m_PoolUsed = Hashtable.Synchronized(new Hashtable());
		private Queue m_Tasks = Queue.Synchronized(new Queue());

		/// <summary>
		/// Mirrors m_Tasks.Count and changes with Interlocked beside every enqueue and dequeue, so
		/// QueueCount can read it without taking m_Lock.
		/// </summary>
		private int m_TasksInQueue = 0;

		/// <summary>
		/// Caps busy plus free workers; paused workers are outside this count.
		/// </summary>
		private volatile int m_MaxThreadCount;

		/// <summary>
		/// true - dispose excess threads
		/// false - put threads to paused queue
		/// </summary>
		private bool m_CachedMinimize = true;

		/// <summary>
		/// The limit is set through the property last. Because m_MaxThreadCount is still 0, the
		/// setter takes its raising branch, and with no tasks queued it creates no worker.
		/// </summary>
		private MyThreadPoolBlocking
			(ThreadInstanceMode mode, bool disposeOnMinimize, int initialMaxThreadCount, Action<string> logHandler)
		{
			m_Mode = mode;

			m_LogHandler = new Action<string>(Log);
			m_ThreadFinalHandler = new Action<CachedThread>(ThreadFinal);
			LogInvoker = logHandler;

			switch (mode)
			{
				case ThreadInstanceMode.ExternalPool:
				case ThreadInstanceMode.DefaultThreadPool:
					//always just minimize threads
					m_CachedMinimize = true;
					break;
				case ThreadInstanceMode.ThreadInstance:
					//user defined choice
					m_CachedMinimize = disposeOnMinimize;
					break;
			}

			MaxThreadCount = initialMaxThreadCount;
		}

		/// <summary>
		/// The chained constructor has already applied the limit without creating a worker, so
		/// m_ExtPool is assigned before any worker needs it. The second MaxThreadCount assignment
		/// finds the same value and returns at once.
		/// </summary>
		private MyThreadPoolBlocking(
			IThreadPool extPool, int initialMaxThreadCount, Action<string> logHandler) : 
			this(ThreadInstanceMode.ExternalPool, true, initialMaxThreadCount, logHandler)
		{
			m_ExtPool = extPool;
			//always just minimize threads
			m_CachedMinimize = true;
			MaxThreadCount = initialMaxThreadCount;
		}

		/// <summary>
		/// Checks the flag first, because a second Dispose call throws.
		/// </summary>
		~MyThreadPoolBlocking() { if (!m_IsDisposed) { Dispose(); } }

		volatile bool m_IsDisposed = false;
		/// <summary>
		/// Disposes only free and paused workers. Busy workers see m_IsDisposed or the null lock in
		/// ThreadFinal when their delegate returns, and dispose themselves there. Queued tasks are
		/// dropped without running, with their invoker and param cleared.
		/// </summary>
		public void Dispose()
		{
			CheckDisposed();
			m_IsDisposed = true;

			CachedThread cthread;
			ThreadPoolStartInfo start;
			lock (m_Lock)
			{
				while (m_PoolFree.Count > 0)
				{
					cthread = m_PoolFree.Dequeue() as CachedThread;
					cthread.Dispose();
				}
				while (m_PoolPaused.Count > 0)
				{
					cthread = m_PoolPaused.Dequeue() as CachedThread;
					cthread.Dispose();
				}

				while (m_Tasks.Count > 0)
				{
					start = m_Tasks.Dequeue() as ThreadPoolStartInfo;
					Interlocked.Decrement(ref m_TasksInQueue);
					start.invoker = null;
					start.param = null;
				}
			}

			// ThreadFinal treats a null lock as a sign that the pool is disposed.
			m_Lock = null;
		}

        private void CheckDisposed()
        {
            if (m_IsDisposed)
                throw new ObjectDisposedException("MyThreadPool is already disposed");
        }

        /// <summary>
        /// Catches everything so that a failing log handler cannot break a worker's catch block or
        /// loop.
        /// </summary>
        private void Log(string text)
        {
            try
            {
                if (LogInvoker != null)
                    LogInvoker.Invoke(text);
            }
            catch { }
        }

		/// <summary>
		/// Each worker calls this on its own thread after its delegate returns. Example: the limit
		/// drops from 2 to 1 while A and B are busy and none are free. When A finishes, 2+0 &gt; 1,
		/// so A leaves the busy set and is disposed or paused. When B finishes, 1+0 &gt; 1 is
		/// false, so B takes the next task or becomes free.
		/// </summary>
		private void ThreadFinal(CachedThread cthread)
		{
			// Copies the field once, so the null check and the lock use the same reference even if
			// Dispose nulls the field in between.
			object sync = m_Lock;
			if (m_IsDisposed || sync == null)
			{
				cthread.Dispose();
				return;
			}

			ThreadPoolStartInfo start = null;
			lock (sync)
			{
				// Checks again under the lock, because Dispose may have run between the first
				// check and taking the lock.
				if (m_IsDisposed)
				{
					cthread.Dispose();
					return;
				}
				if (m_PoolUsed.Count + m_PoolFree.Count > m_MaxThreadCount)
				{
					m_PoolUsed.Remove(cthread);
					if (m_CachedMinimize)
						cthread.Dispose();
					else
						m_PoolPaused.Enqueue(cthread);
				}
				else if (m_Tasks.Count > 0)
				{
					// The worker stays in m_PoolUsed because it goes straight on to this task.
					start = m_Tasks.Dequeue() as ThreadPoolStartInfo;
					Interlocked.Decrement(ref m_TasksInQueue);
				}
				else
				{
					m_PoolUsed.Remove(cthread);
					m_PoolFree.Enqueue(cthread);
				}
			}

			// Runs after the lock is released. A dedicated-thread worker only stores the task and
			// signals; the other kinds queue a new run.
			if (start != null) cthread.Invoke(start);
		}

		/// <summary>
		/// Raising the limit gives queued tasks to paused workers first, then to new ones, as far
		/// as the new room allows. Lowering it moves free workers to paused until busy plus free
		/// fits. Busy workers above the limit are cut later by ThreadFinal as they finish.
		/// </summary>
		public int MaxThreadCount
		{
			get { return m_MaxThreadCount; }
            set
            {
                CheckDisposed();
                lock (m_Lock)
                {
                    if (m_MaxThreadCount == value)
                        return;

                    if (m_MaxThreadCount < value)
                    {
                        m_MaxThreadCount = value;
                        if (m_Tasks.Count > 0)
                        {
                            int created = m_PoolUsed.Count;
                            int free = m_PoolFree.Count;
                            // Example: the limit goes from 2 to 4 with 2 busy, 0 free, 1 paused
                            // and 3 queued. realfree = 4-2-0 = 2, so the paused worker takes one
                            // task, a new worker takes another, and the third task stays queued.
                            int realfree = m_MaxThreadCount - created - free;
                            for (; m_PoolPaused.Count > 0 && m_Tasks.Count > 0 && realfree-- > 0; )
                            {
                                ThreadPoolStartInfo start = m_Tasks.Dequeue() as ThreadPoolStartInfo;
                                Interlocked.Decrement(ref m_TasksInQueue);
                                CachedThread cth = m_PoolPaused.Dequeue() as CachedThread;
                                m_PoolUsed[cth] = cth;
                                cth.Invoke(start);
                            }
                            for (; m_Tasks.Count > 0 && realfree-- > 0; )
                            {
                                ThreadPoolStartInfo start = m_Tasks.Dequeue() as ThreadPoolStartInfo;
                                Interlocked.Decrement(ref m_TasksInQueue);
                                CachedThread cth = CreateNewThread();
                                m_PoolUsed[cth] = cth;
                                cth.Invoke(start);
                            }
                        }
                    }
                    else //m_MaxThreadCount > value)
                    {
                        m_MaxThreadCount = value;

                        // Example: the limit drops from 4 to 2 with 1 busy and 3 free. 1+3 and 1+2
                        // exceed 2, so two free workers are paused; 1+1 does not, so the loop
                        // stops.
                        int created = m_PoolUsed.Count;
                        int free = m_PoolFree.Count;
                        if (created + free > m_MaxThreadCount)
                        {
                            //cache extra spare threads
                            for (; free > 0 && created + free > m_MaxThreadCount; free--)
                            {
                                CachedThread cth = m_PoolFree.Dequeue() as CachedThread;
                                m_PoolPaused.Enqueue(cth);
                            }
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Raises the limit by one and starts at most one queued task, on a paused worker if there
		/// is one, else on a new worker.
		/// </summary>
		public void IncrementMaxThreadCount()
		{
			lock (m_Lock)
			{
				m_MaxThreadCount++;
				if (m_Tasks.Count > 0)
				{
					if (m_PoolPaused.Count > 0)
					{
						ThreadPoolStartInfo start = m_Tasks.Dequeue() as ThreadPoolStartInfo;
						Interlocked.Decrement(ref m_TasksInQueue);
						CachedThread cth = m_PoolPaused.Dequeue() as CachedThread;
						m_PoolUsed[cth] = cth;
						cth.Invoke(start);
					}
					else
					{
						ThreadPoolStartInfo start = m_Tasks.Dequeue() as ThreadPoolStartInfo;
						Interlocked.Decrement(ref m_TasksInQueue);
						CachedThread cth = CreateNewThread();
						m_PoolUsed[cth] = cth;
						cth.Invoke(start);
					}
				}
			}
		}

		/// <summary>
		/// Lowers the limit by one, never below 1, and pauses at most one free worker. Any excess
		/// that remains among busy workers is trimmed in ThreadFinal.
		/// </summary>
		public void DecrementMaxThreadCount()
		{
			lock (m_Lock)
			{
				if (m_MaxThreadCount <= 1)
				{ throw new InvalidOperationException("Cannot decrement thread count. Minimal value is 1"); }

				m_MaxThreadCount--;

				int created = m_PoolUsed.Count;
				int free = m_PoolFree.Count;
				if (created + free > m_MaxThreadCount && free > 0)
				{
					CachedThread cth = m_PoolFree.Dequeue() as CachedThread;
					m_PoolPaused.Enqueue(cth);
				}
			}
		}

		/// <summary>
		/// Counts only tasks still waiting for a worker, not running ones.
		/// </summary>
		public int QueueCount
		{ get { return m_TasksInQueue; } }

		/// <summary>
		/// Builds the worker kind that matches the pool's mode, wired to the shared log and finish
		/// handlers.
		/// </summary>
		private CachedThread CreateNewThread()
		{
			CachedThread result = null;

			switch (m_Mode)
			{
				case ThreadInstanceMode.DefaultThreadPool:
					result = new CachedThreadPooled(m_LogHandler, m_ThreadFinalHandler);
					break;
				case ThreadInstanceMode.ExternalPool:
					result = new CachedThreadWrappered(m_ExtPool, m_LogHandler, m_ThreadFinalHandler);
					break;
				case ThreadInstanceMode.ThreadInstance:
					result = new CachedThreadInstanced(m_LogHandler, m_ThreadFinalHandler);
					break;
			}

			return result;
		}

		/// <summary>
		/// Returns true when the call went to a worker at once and false when it was queued. A
		/// queued task starts later, from ThreadFinal or from a raised limit. A paused or new
		/// worker is used only while fewer than MaxThreadCount are busy.
		/// </summary>
		public bool StartThread(Delegate invoker, object[] param, System.Threading.ThreadPriority priority)
		{
			CheckDisposed();
			ThreadPoolStartInfo info = new ThreadPoolStartInfo(invoker, param);
			info.threadPriority = priority;

			CachedThread cth = null;
			lock (m_Lock)
			{
				if (m_PoolFree.Count > 0)
				{
					cth = m_PoolFree.Dequeue() as CachedThread;
					m_PoolUsed[cth] = cth;
				}
				else if (m_PoolUsed.Count < m_MaxThreadCount)
				{
					//if cached thread paused, use it
					if (m_PoolPaused.Count > 0)
					{ cth = m_PoolPaused.Dequeue() as CachedThread; }
					else
					{ cth = CreateNewThread(); }
					m_PoolUsed[cth] = cth;
				}
				else
				{
					m_Tasks.Enqueue(info);
					Interlocked.Increment(ref m_TasksInQueue);
				}
			}

			if (cth != null)
			{
				cth.Invoke(info);
				return true;
			}
			else
				return false;
		}

		public bool StartThread(Delegate invoker, object[] param)
		{ return StartThread(invoker, param, ThreadPriority.Normal); }

#region internal classes
		/// <summary>
		/// Invoke starts one ThreadPoolStartInfo. When the run ends, the worker must call
		/// ThreadFinal(this) so the owning pool can reuse or retire it.
		/// </summary>
		abstract class CachedThread : IDisposable
		{
			/// <summary>
			/// Используется для записи в основной лог-файл
			/// </summary>
			public Action<string> LogEvent;

			/// <summary>
			/// Рапортует основному тред-пулу о том, что работа завершена
			/// </summary>
			public Action<CachedThread> ThreadFinal;

			/// <summary>
			/// The task being run. Invoke sets it, and the subclass clears it before reporting
			/// back.
			/// </summary>
			protected ThreadPoolStartInfo m_StartInfo;

			public abstract void Invoke(ThreadPoolStartInfo start);

			protected void SetupInvokers(Action<string> logevent, Action<CachedThread> threadfinal)
			{
				LogEvent = logevent;
				ThreadFinal = threadfinal;
			}

			/// <summary>
			/// With both delegates dropped, a worker disposed in the middle of a run skips logging
			/// and the ThreadFinal report when its delegate returns.
			/// </summary>
			public virtual void Dispose()
			{
				LogEvent = null;
				ThreadFinal = null;
			}
		}

		/// <summary>
		/// Создает потоки при создании. Останавливает потоки по запросу.
		/// </summary>
		class CachedThreadInstanced : CachedThread
		{
			Thread m_Thread;
			/// <summary>
			/// Invoke signals it to start a run; Dispose signals it to wake the thread so the
			/// thread can exit.
			/// </summary>
			ManualResetEvent m_rEvent;
			volatile bool m_StopFlag;
			ThreadPriority m_LastPriority = ThreadPriority.Normal;

			public CachedThreadInstanced(Action<string> logevent, Action<CachedThread> threadfinal)
			{
				SetupInvokers(logevent, threadfinal);

				m_StopFlag = false;

				m_rEvent = new ManualResetEvent(false);

				m_LastPriority = ThreadPriority.Normal;
				// A background thread with a maxStackSize of 131072 bytes, so it doesn't keep the
				// process alive. It starts at once and blocks on m_rEvent until the first Invoke.
				m_Thread = new Thread(new ThreadStart(ThreadFunc), 131072);
				m_Thread.IsBackground = true;
				m_Thread.Priority = m_LastPriority;
				m_Thread.Start();
			}

			~CachedThreadInstanced() { Dispose(); }

			/// <summary>
			/// The stop flag makes later calls return at once. The event is set before it is
			/// closed, so a waiting thread wakes, sees m_StopFlag and returns.
			/// </summary>
			public override void Dispose()
			{
				if (m_StopFlag) return;
				m_StopFlag = true;
				base.Dispose();
				if (m_rEvent != null)
				{
					m_rEvent.Set();
					m_rEvent.Close();
				}
			}

			public override void Invoke(ThreadPoolStartInfo param)
			{
				m_StartInfo = param;
				// The thread's priority changes only when a task asks for a different one from the
				// last applied.
				if (m_LastPriority != m_StartInfo.threadPriority)
				{
					m_Thread.Priority = m_StartInfo.threadPriority;
					m_LastPriority = m_StartInfo.threadPriority;
				}
				m_rEvent.Set();
			}

			private void ThreadFunc()
			{
				while (!m_StopFlag)
				{
					m_rEvent.WaitOne();
					if (m_StopFlag)
						return;

					try
					{
						if (m_StartInfo != null)
							m_StartInfo.invoker.DynamicInvoke(m_StartInfo.param);
					}
					catch (ThreadAbortException e)
					{
						// Cancels the abort so it is not raised again at the end of this catch,
						// which keeps the loop alive.
						Thread.ResetAbort();
						if (LogEvent != null) LogEvent(e.ToString());
					}
					catch (Exception e)
					{
						if (LogEvent != null) LogEvent(e.ToString());
					}
					finally
					{
						// Reset and clearing m_StartInfo must come before ThreadFinal, because
						// ThreadFinal may call Invoke on this same worker with the next task. In
						// the other order, that task's Set and start info would be wiped, and the
						// thread would block with the worker still marked busy.
						m_rEvent.Reset();
						m_StartInfo = null;
						if (ThreadFinal != null) ThreadFinal(this);
					}
				}
			}
		}

		/// <summary>
		/// Работа обертки над каким-то ThreadPool
		/// </summary>
		class CachedThreadWrappered : CachedThread
		{
			IThreadPool m_ExtPool;

			public CachedThreadWrappered(IThreadPool pool, Action<string> logevent, Action<CachedThread> threadfinal)
			{
				SetupInvokers(logevent, threadfinal);

				m_ExtPool = pool;
			}

			~CachedThreadWrappered() { Dispose(); }

			public override void Dispose()
			{
				base.Dispose();
			}

			/// <summary>
			/// Gives ThreadFunc to the external pool with no parameters. The task travels in
			/// m_StartInfo, so one worker carries one task at a time.
			/// </summary>
			public override void Invoke(ThreadPoolStartInfo start)
			{
				m_StartInfo = start;
				m_ExtPool.StartThread(new ThreadStart(ThreadFunc), null);
			}

			/// <summary>
			/// m_StartInfo is cleared before ThreadFinal, because ThreadFinal may call Invoke and
			/// store the next task here.
			/// </summary>
			public void ThreadFunc()
			{
				try
				{
					if (m_StartInfo == null) 
						return;

					m_StartInfo.invoker.DynamicInvoke(m_StartInfo.param);
				}
				catch (ThreadAbortException e)
				{
                    // Cancels the abort so it is not raised again, and the finally block still
                    // reports back.
                    Thread.ResetAbort();
                    if (LogEvent != null) LogEvent(e.ToString());
				}
				catch (Exception e)
				{
					if (LogEvent != null) LogEvent(e.ToString());
				}
				finally
				{
					m_StartInfo = null;
					if (ThreadFinal != null) ThreadFinal(this);
				}
			}
		}

		/// <summary>
		/// работа через ThreadPool
		/// </summary>
		class CachedThreadPooled : CachedThread
		{
			public CachedThreadPooled(Action<string> logevent, Action<CachedThread> threadfinal)
			{ SetupInvokers(logevent, threadfinal); }

			~CachedThreadPooled() { Dispose(); }

			public override void Dispose()
			{ base.Dispose(); }

			/// <summary>
			/// Passes the task as the ThreadPool state instead of storing it, so Run needs no
			/// field.
			/// </summary>
			public override void Invoke(ThreadPoolStartInfo start)
			{ ThreadPool.QueueUserWorkItem(new WaitCallback(Run), start); }

			/// <summary>
			/// Reports through ThreadFinal in finally whether the delegate succeeded, threw or was
			/// aborted. A null or wrong-typed state skips the call but still reports.
			/// </summary>
			public void Run(object state)
			{
				try
				{
					ThreadPoolStartInfo start = state as ThreadPoolStartInfo;
					if (start == null) return;

					start.invoker.DynamicInvoke(start.param);
				}
				catch (ThreadAbortException e)
				{
                    Thread.ResetAbort();
                    if (LogEvent != null) LogEvent(e.ToString());
				}
				catch(Exception e)
				{
					if (LogEvent != null) LogEvent(e.ToString());
				}
				finally
				{
					if (ThreadFinal != null) ThreadFinal(this);
				}
			}
		}
#endregion
	}

	/// <summary>
	/// Keeps no queue or workers of its own: every call goes straight to the .NET ThreadPool, and
	/// its limits are the process-wide ThreadPool limits.
	/// </summary>
	public class MyThreadPoolBasic : IThreadPool
	{
        
		#region static methods

		public static MyThreadPoolBasic CreatePool()
		{ return new MyThreadPoolBasic(); }

		public static MyThreadPoolBasic CreatePool(Action<string> logEvent)
		{ return new MyThreadPoolBasic(logEvent); }

		public static MyThreadPoolBasic CreatePool(int initialThreadCount, Action<string> logEvent)
		{ return new MyThreadPoolBasic(initialThreadCount, logEvent); }

		#endregion

		public Action<string> LogInvoker;

		object m_Lock = new Object();
      	
		public MyThreadPoolBasic() {}

		public MyThreadPoolBasic(Action<string> logEvent) : this()
		{ LogInvoker = logEvent; }

		public MyThreadPoolBasic(int initialMaxThreadCount, Action<string> logEvent) : this(logEvent)
		{ MaxThreadCount = initialMaxThreadCount; }

		/// <summary>
		/// Items queued before Dispose but run afterwards return without calling the delegate.
		/// Exceptions are swallowed, including those from the log handler.
		/// </summary>
		private void Run(object state)
		{
			if (m_IsDisposed) return;

			try
			{
				ThreadPoolStartInfo start = state as ThreadPoolStartInfo;
				if (start == null) return;

				start.invoker.DynamicInvoke(start.param);
			}
			catch (ThreadAbortException e)
			{
				Thread.ResetAbort();
				try { if (LogInvoker != null) LogInvoker.Invoke(e.ToString()); }
				catch { }
			}
			catch (Exception e)
			{
				try { if (LogInvoker != null) LogInvoker.Invoke(e.ToString()); }
				catch { }
			}
		}

		/// <summary>
		/// Only a non-Normal request that differs from the thread's current priority changes it,
		/// and finally restores the old value before the thread goes back to the pool. Example: a
		/// Normal request on a thread now at BelowNormal runs at BelowNormal, unchanged.
		/// </summary>
		private void RunPriority(object state)
		{
			if (m_IsDisposed) return;

			bool changed = false;
			var initial = ThreadPriority.Normal;
			try
			{
				ThreadPoolStartInfo start = state as ThreadPoolStartInfo;
                if (start == null) return;

				if (start.threadPriority != ThreadPriority.Normal)
				{
					initial = Thread.CurrentThread.Priority;
					if (initial != start.threadPriority)
					{
						Thread.CurrentThread.Priority = start.threadPriority;
						changed = true;
					}
				}

				start.invoker.DynamicInvoke(start.param);
			}
			catch (ThreadAbortException e)
			{
				Thread.ResetAbort();
				try { if (LogInvoker != null) LogInvoker.Invoke(e.ToString()); }
				catch { }
			}
			catch (Exception e)
			{
				try { if (LogInvoker != null) LogInvoker.Invoke(e.ToString()); }
				catch { }
			}
			finally
			{
				if (changed)
					Thread.CurrentThread.Priority = initial;
			}
		}

		/// <summary>
		/// Returns the result of QueueUserWorkItem, not whether the delegate ran. It doesn't check
		/// m_IsDisposed, so items queued after Dispose are accepted but skipped by Run.
		/// </summary>
		public bool StartThread(Delegate invoker, object[] param)
		{
			ThreadPoolStartInfo info = new ThreadPoolStartInfo(invoker, param);
			return ThreadPool.QueueUserWorkItem(new WaitCallback(Run), info);
		}

		public bool StartThread(Delegate invoker, object[] param, ThreadPriority priority)
		{
			ThreadPoolStartInfo info = new ThreadPoolStartInfo(invoker, param, priority);
			return ThreadPool.QueueUserWorkItem(new WaitCallback(RunPriority), info);
		}

		#region dispose
		volatile bool m_IsDisposed = false;
		/// <summary>
		/// Repeat calls are ignored. Items already queued are not cancelled; they return early in
		/// Run.
		/// </summary>
		public void Dispose()
		{ 
			if (m_IsDisposed) return;
			m_IsDisposed = true;
			LogInvoker = null;
		}
		#endregion

		/// <summary>
		/// Reads and writes the process-wide ThreadPool limits, so changes made by other code show
		/// here. The setter gives one value to both the worker and completion-port limits. The
		/// setter ignores the bool from SetMaxThreads, so a value the runtime rejects leaves the
		/// limits as they were.
		/// </summary>
		public int MaxThreadCount
		{
			get 
			{ 
				int workerMax;
				int perfMax;
				ThreadPool.GetMaxThreads(out workerMax, out perfMax);
				return workerMax;
			}
			set
			{ ThreadPool.SetMaxThreads(value, value); }
		}

		public void SetMaxThreads(int workerThreads, int completionPortThreads)
		{ ThreadPool.SetMaxThreads(workerThreads, completionPortThreads); }

		/// <summary>
		/// Reads and then writes under m_Lock, which orders only callers of this instance. Example:
		/// with a worker limit of 50 and a completion-port limit of 200, both become 51.
		/// </summary>
		public void IncrementMaxThreadCount()
		{ lock (m_Lock) MaxThreadCount++; }

		public void DecrementMaxThreadCount()
		{ 
			lock (m_Lock) 
			{
				int prev = MaxThreadCount;
				if (prev <= 1) 
				{ throw new InvalidOperationException("Cannot decrement thread count. Minimal value is 1"); }
				MaxThreadCount = prev - 1;
			} 
		}

		/// <summary>
		/// Returns -1 because this class keeps no queue of its own to count.
		/// </summary>
		public int QueueCount
		{ get { return -1; } }
	}
}
