/*
 * Runs delegates on a capped set of reusable worker wrappers. A worker is idle in m_PoolFree,
 * parked in m_PoolPaused, or busy. StartThread hands a task straight to an idle worker or queues
 * it in m_Tasks. Each worker reports back through ThreadFinal when its task ends. ThreadFinal then
 * retires the worker if a shrink is still owed, gives it the next queued task, or returns it to
 * the idle queue. MaxThreadCount and the increment/decrement methods grow or shrink the worker
 * set, either disposing surplus workers or parking them. Workers run on a dedicated thread, on the
 * .NET ThreadPool, or on an external IThreadPool, depending on the mode.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;
using lanvaria.Service.ThreadPools;

namespace lanvaria.Service.ThreadPools {
	/// <summary>
	/// Holds a delegate, its arguments and a priority; only dedicated-thread workers apply the
	/// priority.
	/// </summary>
	public class ThreadPoolStartInfo 
	{
		public System.Delegate invoker;
		public object[] param;
		public ThreadPriority threadPriority = ThreadPriority.Normal;

		public ThreadPoolStartInfo(System.Delegate inv, object[] par) 
		{
			this.invoker = inv;
			this.param = par;
		}

		public ThreadPoolStartInfo(System.Delegate inv, object[] par, ThreadPriority priority) : this(inv, par)
		{
			this.threadPriority = priority;
		}
	}

	public class MyThreadPoolConcurrent: IThreadPool, IDisposable 
	{
		/// <summary>
		/// Selects which CachedThread subclass CreateNewThread builds.
		/// </summary>
		public enum ThreadInstanceMode 
		{
			ThreadInstance = 1,
			ExternalPool = 2,
			DefaultThreadPool = 3
		}

        public Action<string> LogInvoker;



        /// <summary>
        /// Dedicated threads; disposeOnMinimize decides whether shrinking the pool disposes surplus
        /// workers or parks them for reuse.
        /// </summary>
        public static MyThreadPoolConcurrent CreatePool_ThreadInstances(int initialMaxThreadCount, bool disposeOnMinimize, Action<string> logHandler)
        {
            return CreatePool(ThreadInstanceMode.ThreadInstance, null, disposeOnMinimize, initialMaxThreadCount, logHandler);
        }

        public static MyThreadPoolConcurrent CreatePool_DefaultThreadPool(int initialMaxThreadCount, Action<string> logHandler)
        {
            return CreatePool(ThreadInstanceMode.DefaultThreadPool, null, true, initialMaxThreadCount, logHandler);
        }

        public static MyThreadPoolConcurrent CreatePool_ExtThreadPool(IThreadPool extPool, int initialMaxThreadCount, Action<string> logHandler)
        {
            return CreatePool(ThreadInstanceMode.ExternalPool, extPool, true, initialMaxThreadCount, logHandler);
        }

        /// <summary>
        /// Rejects counts below 1, rejects counts above 1000 in dedicated-thread mode, and requires
        /// extPool in ExternalPool mode. DefaultThreadPool always disposes on shrink whatever is
        /// passed. A mode value outside the three returns null.
        /// </summary>
        public static MyThreadPoolConcurrent CreatePool(ThreadInstanceMode mode, IThreadPool extPool, bool disposeOnMinimize, int initialMaxThreadCount, Action<string> logHandler)
        {
            if (initialMaxThreadCount < 1)
            {
                throw new ArgumentOutOfRangeException("Minimal value for MaxThreadCount should be 1");
            }

            MyThreadPoolConcurrent thPool = null;

            switch (mode)
            {
                case ThreadInstanceMode.ThreadInstance:
                    if (initialMaxThreadCount > 1000)
                    {
                        throw new ArgumentOutOfRangeException("Maximal value for MaxThreadCount should be 1000");
                    }
                    thPool = new MyThreadPoolConcurrent(mode, disposeOnMinimize, initialMaxThreadCount, logHandler);
                    break;

                case ThreadInstanceMode.DefaultThreadPool:
                    thPool = new MyThreadPoolConcurrent(mode, true, initialMaxThreadCount, logHandler);
                    break;

                case ThreadInstanceMode.ExternalPool:
                    if (extPool == null)
                    {
                        throw new ArgumentException("extPool cannot be null when using ExternalPool mode");
                    }
                    thPool = new MyThreadPoolConcurrent(extPool, initialMaxThreadCount, logHandler);
                    break;
            }

            return thPool;
        }

		private ThreadInstanceMode m_Mode = ThreadInstanceMode.DefaultThreadPool;

		/// <summary>
		/// Serialises changes to m_MaxThreadCount; the queues themselves are concurrent
		/// collections.
		/// </summary>
		private object m_Lock = new object();

		/// <summary>
		/// Idle workers ready to take a task.
		/// </summary>
		private ConcurrentQueue<CachedThread> m_PoolFree = new ConcurrentQueue<CachedThread>();
        /// <summary>
        /// Parked workers, kept alive so that growing the count again can reuse them rather than
        /// create new ones.
        /// </summary>
        private ConcurrentQueue<CachedThread> m_PoolPaused = new ConcurrentQueue<CachedThread>();
        /// <summary>
        /// Every live worker keyed by GetHashCode; CreateNewThread adds to it and DisposeThread
        /// removes from it.
        /// </summary>
        private ConcurrentDictionary<int, CachedThread> m_PoolAllThreads = new ConcurrentDictionary<int, CachedThread> ();

		/// <summary>
		/// Tasks waiting for a worker; drained by ThreadFinal and TryPullQueue.
		/// </summary>
		private ConcurrentQueue<ThreadPoolStartInfo> m_Tasks = new ConcurrentQueue<ThreadPoolStartInfo>();

		/// <summary>
		/// When true, shrinking disposes workers; when false, it parks them in m_PoolPaused.
		/// </summary>
		private bool m_CachedMinimize = true;

        /// <summary>
        /// The log and ThreadFinal delegates are created once here and shared by every worker.
        /// Because m_MaxThreadCount starts at 0, the final assignment creates initialMaxThreadCount
        /// workers.
        /// </summary>
        private MyThreadPoolConcurrent(ThreadInstanceMode mode, bool disposeOnMinimize, int initialMaxThreadCount, Action<string> logHandler) 
		{
			m_Mode = mode;
            m_LogHandler = this.Log;
            m_ThreadFinalHandler = this.ThreadFinal;

            LogInvoker = logHandler;

			switch (mode) 
			{
				case ThreadInstanceMode.ExternalPool:
                case ThreadInstanceMode.DefaultThreadPool:
					m_CachedMinimize = true;
					break;

				case ThreadInstanceMode.ThreadInstance:
					m_CachedMinimize = disposeOnMinimize;
					break;
			}

            this.MaxThreadCount = initialMaxThreadCount;
		}

        /// <summary>
        /// Chaining with a count of 0 makes the base setter return early (0 == 0), so no worker is
        /// built before m_ExtPool is assigned. The real count is applied afterwards, and each
        /// CachedThreadWrappered receives a non-null pool.
        /// </summary>
        private MyThreadPoolConcurrent(IThreadPool extPool, int initialMaxThreadCount, Action<string> logHandler)
            : this(ThreadInstanceMode.ExternalPool, true, 0, logHandler)
        {
            this.m_ExtPool = extPool;
			m_CachedMinimize = true;
            this.MaxThreadCount = initialMaxThreadCount;
		}

		~MyThreadPoolConcurrent()
		{
			if(!m_IsDisposed) Dispose();
		}

		/// <summary>
		/// A second call throws. The flag is set before draining, so busy workers that finish later
		/// are disposed in ThreadFinal instead of being requeued. Queued tasks never run; only
		/// their references are cleared.
		/// </summary>
		public void Dispose()
		{
			CheckDisposed();

			CachedThread cthread;
			m_IsDisposed = true;

            while(m_PoolFree.TryDequeue(out cthread))
            {
                DisposeThread(cthread);
            }
            while (m_PoolPaused.TryDequeue(out cthread))
            {
                DisposeThread(cthread);
            }

            ThreadPoolStartInfo info;
            while(m_Tasks.TryDequeue(out info))
            {
                info.invoker = null;
                info.param = null;
            }
        }


        private void CheckDisposed() 
		{
			if(m_IsDisposed) throw new ObjectDisposedException("MyThreadPool is already disposed"); ;
		}

        /// <summary>
        /// Exceptions from the log handler are swallowed so that logging inside worker catch blocks
        /// cannot break a worker.
        /// </summary>
        private void Log(string text)
        {
            Action<string> handler = LogInvoker;
            try
            {
                if (handler != null)
                {
                    handler(text);
                }
            }catch {}
        }


		private volatile bool m_IsDisposed = false;


		// ----------------------

        private IThreadPool m_ExtPool;

        private Action<string> m_LogHandler;

        private Action<CachedThread> m_ThreadFinalHandler;

        /// <summary>
        /// Number of busy workers still owed retirement after a shrink found too few idle workers;
        /// each finishing worker consumes one.
        /// </summary>
        private int m_RemainToPause;

		private volatile int m_MaxThreadCount;
		/// <summary>
		/// The setter adjusts the worker count immediately where it can. For example, with a count
		/// of 4, one idle worker and all others busy, setting 2 gives removed = 2. The idle worker
		/// is disposed or parked, and rem = 1 is added to m_RemainToPause, so the next worker to
		/// finish is retired. Growth creates or reuses workers and passes each through ThreadFinal,
		/// which either gives it a queued task or makes it idle. If retirements are still pending,
		/// ThreadFinal retires the new worker instead, which nets out the earlier shrink.
		/// </summary>
		public int MaxThreadCount 
		{
			get {return m_MaxThreadCount;}
			set 
			{
				CheckDisposed();

				lock(m_Lock) 
				{
	                if (m_MaxThreadCount == value) return;

					if(m_CachedMinimize) 
					{
						if(m_MaxThreadCount < value) 
						{
							int added = value - m_MaxThreadCount;
							m_MaxThreadCount = value;
							for(int i=0; i<added; i++) 
							{
								CachedThread cthread = CreateNewThread();
								ThreadFinal(cthread);
							}
						}
						else 
						{
							int removed = m_MaxThreadCount - value;
							m_MaxThreadCount = value;

							int rem = removed;
							for(int i=0; i<removed; i++) 
							{
                                CachedThread cthread = null;
                                if(!m_PoolFree.TryDequeue(out cthread))
                                {
                                    break;
                                }
								DisposeThread(cthread);
								rem--;
							}
							Interlocked.Add(ref m_RemainToPause, rem); 
						}
					}
					else 
					{
						if(m_MaxThreadCount < value) 
						{
							int added = value - m_MaxThreadCount;
							m_MaxThreadCount = value;
							for(int i=0; i<added; i++) 
							{
                                CachedThread cthread = null;
                                if(!m_PoolPaused.TryDequeue(out cthread))
                                {
                                    cthread = CreateNewThread();
                                }
								ThreadFinal(cthread);
							}
						}
						else 
						{
							int removed = m_MaxThreadCount - value;
							m_MaxThreadCount = value;

							int rem = removed;
							for(int i=0; i<removed; i++) 
							{
                                CachedThread cthread = null;
                                if(!m_PoolFree.TryDequeue(out cthread))
                                {
                                    break;                                    
                                }
								m_PoolPaused.Enqueue(cthread);
								rem--;
							}
							Interlocked.Add(ref m_RemainToPause, rem); 
						}
					}
				}
			}
		}

		/// <summary>
		/// Reuses a parked worker if there is one, otherwise creates a worker, and routes it
		/// through ThreadFinal like the setter's growth path.
		/// </summary>
		public void IncrementMaxThreadCount()
		{
			lock(m_Lock) 
			{
				m_MaxThreadCount++;
			}
            CachedThread cthread = null;
            if(!m_PoolPaused.TryDequeue(out cthread))
            {
                cthread = CreateNewThread();
            }
			ThreadFinal(cthread);
		}

		/// <summary>
		/// Refuses to go below 1. If no worker is idle, the retirement is deferred through
		/// m_RemainToPause to the next worker that finishes.
		/// </summary>
		public void DecrementMaxThreadCount()
		{
			lock(m_Lock) 
			{
				if(m_MaxThreadCount <= 1) throw new InvalidOperationException("Cannot decrement thread count. Minimal value is 1");
				m_MaxThreadCount--;
			}
            CachedThread cthread = null;
            if(!m_PoolFree.TryDequeue(out cthread))
            {
                Interlocked.Add(ref m_RemainToPause, 1);
                return;
            }
			if(m_CachedMinimize) 
			{
				DisposeThread(cthread);
			}
			else 
			{
				m_PoolPaused.Enqueue(cthread);
			}
		}


		public int QueueCount
		{
            get {return m_Tasks.Count;}
		}

        /// <summary>
        /// Registers the new worker in m_PoolAllThreads; m_Mode must be one of the three modes,
        /// otherwise cthread stays null here.
        /// </summary>
        private CachedThread CreateNewThread()
        {
            CachedThread cthread = null;

            switch (m_Mode)
            {
                case ThreadInstanceMode.DefaultThreadPool:
                    cthread = new CachedThreadPooled(m_LogHandler, m_ThreadFinalHandler);
                    break;

                case ThreadInstanceMode.ExternalPool:
                    cthread = new CachedThreadWrappered(m_ExtPool, m_LogHandler, m_ThreadFinalHandler);
                    break;

                case ThreadInstanceMode.ThreadInstance:
                    cthread = new CachedThreadInstanced(m_LogHandler, m_ThreadFinalHandler);
                    break;
            }
            m_PoolAllThreads.TryAdd(cthread.GetHashCode(), cthread);
            return cthread;
            
        }

        private void DisposeThread(CachedThread cthread)
        {
            if(m_PoolAllThreads != null)
            {
                CachedThread cthread_dont_care = null;
                m_PoolAllThreads.TryRemove(cthread.GetHashCode(), out cthread_dont_care);
            }
            cthread.Dispose();
        }

        /// <summary>
        /// Pairs idle workers with queued tasks until either runs out. If another thread takes the
        /// last task between the count check and the dequeue, the worker is put back, the loop
        /// yields, and the counts are checked again.
        /// </summary>
        private void TryPullQueue()
        {
            while(true)
            {
                CachedThread cthread = null;
                ThreadPoolStartInfo start = null;
                if(m_PoolFree.Count == 0)
                {
                    return;
                }
                if (m_Tasks.Count == 0)
                {
                    return;
                }
                if(!m_PoolFree.TryDequeue(out cthread))
                {
                    return;
                }
                if(!m_Tasks.TryDequeue(out start))
                {
                    m_PoolFree.Enqueue(cthread);
                    Thread.Sleep(0);
                }
                else
                {
                    cthread.Invoke(start);
                }
            }
        }
        /// <summary>
        /// Incremented by StartThread and decremented when a task is handed out directly or through
        /// ThreadFinal. ThreadFinal calls TryPullQueue only when its own decrement leaves this
        /// non-negative.
        /// </summary>
        private int m_TasksToRunCount;

        /// <summary>
        /// Invoked by each worker when its task ends, and by the pool for new workers. Order:
        /// dispose if the pool is disposed, then retire if a shrink is owed, then take a queued
        /// task, and otherwise become idle and try to pull.
        /// </summary>
        private void ThreadFinal(CachedThread cthread)
        {
            if(m_IsDisposed) {
                DisposeThread(cthread);
                return;
            }

            int remain;
            if(m_RemainToPause > 0) 
            {
                // The counter is decremented and then checked, so two workers racing for the last
                // owed slot cannot both retire; the loser gives its slot back below.
                remain = Interlocked.Decrement(ref m_RemainToPause);
                if(remain >= 0) 
                {
                    if(m_CachedMinimize) 
                    {
                        DisposeThread(cthread);
                    }
                    else 
                    {
                        m_PoolPaused.Enqueue(cthread);
                    }
                    return;
                }
                Interlocked.Increment(ref m_RemainToPause);
            }

            ThreadPoolStartInfo continueTask = null;
            if(m_Tasks.TryDequeue(out continueTask)) 
            {
                Interlocked.Decrement(ref m_TasksToRunCount);
                cthread.Invoke(continueTask);
                return;
            }


            // The worker is made idle before TryPullQueue runs, so that loop can pair this same
            // worker with a task that was queued meanwhile.
            m_PoolFree.Enqueue(cthread);
            int remainTasks = Interlocked.Decrement(ref m_TasksToRunCount);
            if(remainTasks < 0) {
                Interlocked.Increment(ref m_TasksToRunCount);
                return;
            }
            TryPullQueue();
		}



        /// <summary>
        /// Returns true only if an idle worker took the task at once. On false the task is queued,
        /// but the TryPullQueue call right after can still start it immediately if a worker became
        /// idle between the failed dequeue and the enqueue.
        /// </summary>
        public bool StartThread(Delegate invoker, object[] param, ThreadPriority priority)
        {
            CheckDisposed();

            ThreadPoolStartInfo listInfo = new ThreadPoolStartInfo(invoker, param);
            listInfo.threadPriority = priority;
            Interlocked.Increment(ref m_TasksToRunCount);

            CachedThread cThread = null;
                if(m_PoolFree.TryDequeue(out cThread))
                {
                    Interlocked.Decrement(ref m_TasksToRunCount);

                    cThread.Invoke(listInfo);
                    return true;
                }

                m_Tasks.Enqueue(listInfo);
                TryPullQueue(); 
            return false;
        }

		public bool StartThread(Delegate invoker, object[] param) 
		{
			return StartThread(invoker, param, ThreadPriority.Normal);
		}





        /// <summary>
        /// One reusable execution slot. Invoke runs a task asynchronously and ThreadFinal is called
        /// back when it ends; Dispose clears both callbacks, so a worker finishing after disposal
        /// no longer calls into the pool.
        /// </summary>
        private abstract class CachedThread : IDisposable
        {
            public Action<string> LogEvent;

            public Action<CachedThread> ThreadFinal;
            
            protected ThreadPoolStartInfo m_StartInfo;

            public abstract void Invoke(ThreadPoolStartInfo start);

            protected void SetupInvokers(Action<string> logevent, Action<CachedThread> threadfinal)
            {
                this.LogEvent = logevent;
                this.ThreadFinal = threadfinal;
            }

            public virtual void Dispose()
            {
                this.LogEvent = null;
                this.ThreadFinal = null;
            }
        }



        /// <summary>
        /// Owns a background thread with a 128 KB stack that loops waiting on a manual-reset event;
        /// Invoke stores the task and sets the event.
        /// </summary>
        private class CachedThreadInstanced : CachedThread
        {
            private Thread m_Thread;
            private System.Threading.ManualResetEvent m_rEvent;

            private volatile bool m_StopFlag = false;

            private ThreadPriority m_LastPriority = ThreadPriority.Normal;

            public CachedThreadInstanced(Action<string> logevent, Action<CachedThread> threadfinal)
            {
                SetupInvokers(logevent, threadfinal);
                
                m_StopFlag = false;
                m_rEvent = new ManualResetEvent(false);
                m_LastPriority = ThreadPriority.Normal;
                m_Thread = new Thread(this.ThreadFunc, 128*1024);
                m_Thread.IsBackground = true;
                m_Thread.Priority = m_LastPriority;
                m_Thread.Start();
			}

			~CachedThreadInstanced()
			{
                this.Dispose();
			}

			/// <summary>
			/// The stop flag makes repeated calls harmless; setting the event wakes the waiting
			/// thread so it sees the flag and exits.
			/// </summary>
			public override void Dispose()
			{
				if(m_StopFlag) return;
				m_StopFlag = true;

                base.Dispose();

                if(m_rEvent != null) 
                {
                    m_rEvent.Set();
                    m_rEvent.Close();
                }
            }

            public override void Invoke(ThreadPoolStartInfo param)
            {
                this.m_StartInfo = param;

                // The thread priority changes only when the requested priority differs from the
                // last one applied.
                if(m_LastPriority != this.m_StartInfo.threadPriority) 
                {
                    m_Thread.Priority = this.m_StartInfo.threadPriority;
                    m_LastPriority = this.m_StartInfo.threadPriority;
                }

                m_rEvent.Set();
            }

            private void ThreadFunc()
            {
                while(!m_StopFlag) 
                {
                    // After waking, the stop flag is checked again so that Dispose's Set does not
                    // run a task.
                    m_rEvent.WaitOne();
                    if(m_StopFlag) return;
					try 
					{
                        if (m_StartInfo != null)
                        {
                            m_StartInfo.invoker.DynamicInvoke(m_StartInfo.param);
                        }
					}
					catch(ThreadAbortException ex)
					{
						Thread.ResetAbort();
						// тред был прерван, убить, нельзя
						if (LogEvent != null) LogEvent.Invoke(ex.ToString());
					}
					catch(Exception ex) 
					{
						if (LogEvent != null) LogEvent.Invoke(ex.ToString());
					}
					finally 
					{
						// The event is reset before ThreadFinal because ThreadFinal may call
						// Invoke with the next task and Set the event again; a reset after that
						// would lose the signal.
						m_rEvent.Reset();
                        this.m_StartInfo = null;
                        if(ThreadFinal != null) 
                        {
                            ThreadFinal.Invoke(this);
                        }
                    }
				}
            }
        }

        /// <summary>
        /// Each Invoke queues a new ThreadFunc job on the external pool; m_StartInfo holds the task
        /// until that job runs and is cleared before ThreadFinal.
        /// </summary>
        private class CachedThreadWrappered : CachedThread
        {
            private IThreadPool m_ExtPool;

            public CachedThreadWrappered(IThreadPool pool, Action<string> logevent, Action<CachedThread> threadfinal)
            {
                SetupInvokers(logevent, threadfinal);
                this.m_ExtPool = pool;
            }


            ~CachedThreadWrappered()
            {
                this.Dispose();
            }

            public override void Dispose()
            {
                base.Dispose();
            }

            public override void Invoke(ThreadPoolStartInfo start)
            {
                this.m_StartInfo = start;
                this.m_ExtPool.StartThread(new ThreadStart(this.ThreadFunc), null);
            }

            public void ThreadFunc()
            {
                try 
                {
                    if(m_StartInfo == null) return;
                    m_StartInfo.invoker.DynamicInvoke(m_StartInfo.param);
                }
                catch(ThreadAbortException ex)
                {
                    Thread.ResetAbort();
                    if (LogEvent != null) LogEvent.Invoke(ex.ToString());
                }
                catch(Exception ex) 
                {
                    if (LogEvent != null) LogEvent.Invoke(ex.ToString());
                }
                finally 
                {
                    this.m_StartInfo = null;
                    if(ThreadFinal != null) 
                    {
                        ThreadFinal.Invoke(this);
                    }
                }
            }

        }

        /// <summary>
        /// Passes the task as state to ThreadPool.QueueUserWorkItem without storing it, so no
        /// per-worker task field is involved.
        /// </summary>
        private class CachedThreadPooled : CachedThread
        {
            public CachedThreadPooled(Action<string> logevent, Action<CachedThread> threadfinal)
            {
                SetupInvokers(logevent, threadfinal);
            }


            ~CachedThreadPooled()
            {
                this.Dispose();
            }

            public override void Dispose()
            {
                base.Dispose();
            }

            public override void Invoke(ThreadPoolStartInfo start)
            {
                ThreadPool.QueueUserWorkItem(this.Run, start);
            }

            /// <summary>
            /// A state that is not a ThreadPoolStartInfo is skipped, yet ThreadFinal still runs in
            /// finally, so the worker always returns to the pool.
            /// </summary>
            public void Run(object state)
            {
                try 
                {
                    ThreadPoolStartInfo start = state as ThreadPoolStartInfo;

                    if(start == null) return;
                    start.invoker.DynamicInvoke(start.param);
                }
                catch(ThreadAbortException ex)
                {
                    Thread.ResetAbort();
                    if (LogEvent != null) LogEvent.Invoke(ex.ToString());
                }
                catch(Exception ex) 
                {
                    if (LogEvent != null) LogEvent.Invoke(ex.ToString());
                }
                finally 
                {
                    if(ThreadFinal != null) 
                    {
                        ThreadFinal.Invoke(this);
                    }
                }
            }

        }


	}

}
