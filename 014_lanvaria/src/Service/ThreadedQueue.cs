/*
 * Runs a caller-supplied handler on a worker thread for every object passed to RegisterMessage, in
 * arrival order. Producers add to a fill queue under m_LockObj. The first message starts a thread
 * through ResourceCounter, using the loop chosen by ThreadModel; later messages set the event in
 * the Hold and HoldTmp models. The worker takes the lock only to swap the fill queue with the
 * processing queue, or to take a single message, and it calls the handler outside the lock so slow
 * handlers do not block producers. On an empty queue, Release exits at once, Hold sleeps on the
 * event until new work or Dispose, and HoldTmp exits after one idle second.
 */
using System;
using System.Collections;
using System.Threading;
using lanvaria.Objects;

using ResourceCounter = lanvaria.Service.CResourceCounter;

namespace lanvaria.Service
{
	public class ThreadedQueue
	{

		// ****************************
		// Config Options

		private const bool m_IsUsingCache = true;

		// Do debug
		private bool m_DoLogThreads = false;

		/// <summary>
		/// These values go to ResourceCounter when a worker thread starts, so they must be set
		/// before the first message arrives.
		/// </summary>
		public void SetLogInfo(string modulelogpoint, string name, bool dolog)
		{
			m_ModuleLogPoint = modulelogpoint;
			m_Name = name;
			m_DoLogThreads = dolog;
		}

		public ThreadPriority tPriority
		{
			get { return m_tPriority; }
			set { m_tPriority = value;}
		}

		public bool tIsBackground
		{
			get { return m_tIsBackground; }
			set { m_tIsBackground = value;}
		}

		/// <summary>
		/// Chooses what the worker does when the fill queue is empty: exit, wait on the event up to
		/// one second and then exit, or wait without limit.
		/// </summary>
		public enum EThreadModel
		{
			Release,
			HoldTmp,
			Hold
		}

		// ****************************
		// Private Fields
		private string m_ModuleLogPoint = "";
		private string m_Name = "";

		private object m_LockObj;
		private Queue m_MessageQueue; /// Очередь наполнения
		private Queue m_MessageQueue2; /// Очередь обработки
		/// <summary>
		/// Created only for Hold and HoldTmp and absent in Release, so code that uses it checks the
		/// model or null first.
		/// </summary>
		private ManualResetEvent m_Event;

		// Это делегат для старта поточка
		private ThreadStart invokerRelease;
		private ThreadStart invokerHold;
		private ThreadStart invokerHoldTmp;

		/// <summary>
		/// This is the delegate handed to the next thread start; it defaults to the Release loop
		/// because m_ThreadModel starts at Release.
		/// </summary>
		private ThreadStart invokerThreadStart;

		/// <summary>
		/// Set when a worker starts and cleared when it exits, always under m_LockObj, so a second
		/// worker is not started while one is still looping.
		/// </summary>
		private volatile bool m_tIsRunning = false;
		private volatile bool m_tAbort = false;
		private ThreadPriority m_tPriority = ThreadPriority.Normal;
		private bool m_tIsBackground = true;

		// Method to invoke when message comes
		private MethodInvokerObject m_Invoker;

		private EThreadModel m_ThreadModel;

		//Управление потоком
		private volatile bool m_UseBasicLockPriority = false;
		private ThreadPriority m_BasicLockPriority = ThreadPriority.Normal;

		// *****************************
		// Public Methods
		public ThreadedQueue( MethodInvokerObject invoker)
		{
			if ( invoker == null )
				throw new ArgumentNullException("invoker");

			m_Invoker = invoker;
			m_MessageQueue = new Queue();
			m_MessageQueue2 = new Queue();
			m_LockObj = new object();

			invokerRelease = new ThreadStart(ThreadFuncRelease);
			invokerHold = new ThreadStart(ThreadFuncHold);
			invokerHoldTmp = new ThreadStart(ThreadFuncHoldTmp);
			invokerThreadStart = invokerRelease;
		}

		~ThreadedQueue()
		{
   		Dispose();
		}

		public EThreadModel ThreadModel
		{
			get { return m_ThreadModel; }
			// Changes are rejected while a worker runs, because the loop delegate and the event
			// are fixed when the thread starts. Switching to Release closes the event; the other
			// models create one if it is missing.
			set 
			{
				lock (m_LockObj)
				{
					if (m_tIsRunning)
						throw new Exception("Thread is already started");

					m_ThreadModel = value;

					switch (value)
					{
						case EThreadModel.Release:
							invokerThreadStart = invokerRelease;
							CloseEvent();
							break;
						case EThreadModel.HoldTmp:
							invokerThreadStart = invokerHoldTmp;
							CreateEvent();
							break;
						case EThreadModel.Hold:
							invokerThreadStart = invokerHold;
							CreateEvent();
							break;
					} //switch (value)
				} //lock
			}
		} //ThreadModel


		public bool UseBasicLockPriority
		{
			get { return m_UseBasicLockPriority;}
		}

		public ThreadPriority BasicLockPriority
		{
			get { return m_BasicLockPriority;}
		}

		public void SetupBasicLockPriority(ThreadPriority basic)
		{
			m_UseBasicLockPriority = true;
			m_BasicLockPriority = basic;
		}

		/// <summary>
		/// When a basic priority is configured, Utils.UpdateThreadPriority_Basic is called with it,
		/// and its result is later passed back to RestoreThreadPriority_Basic. Otherwise Normal is
		/// returned and restoring does nothing.
		/// </summary>
		private ThreadPriority UpdateThreadPriority()
		{
			if (m_UseBasicLockPriority)
				return Utils.UpdateThreadPriority_Basic(m_BasicLockPriority);
			
			return ThreadPriority.Normal;
			
		} //preProcessPriority

		private void RestoreThreadPriority(ThreadPriority tp)
		{
			if (m_UseBasicLockPriority)
				Utils.RestoreThreadPriority_Basic(tp, m_BasicLockPriority);
		}


		/// <summary>
		/// Returns false once Dispose has set the abort flag, and true when the message was queued.
		/// </summary>
		public bool RegisterMessage(object message)
		{
			ThreadPriority th_prior = UpdateThreadPriority();
			try
			{
				lock (m_LockObj)
				{
					if (m_tAbort)
						return false;

					m_MessageQueue.Enqueue(message);

					if (!m_tIsRunning)
					{
						// The worker needs this same lock before it can check the flag, so it
						// cannot see false and exit before this assignment.
						StartThread();
						m_tIsRunning = true;
					} else
					{
						switch ( m_ThreadModel )
						{
							case EThreadModel.HoldTmp:
							case EThreadModel.Hold:
								// The worker resets the event under this lock before it waits, so
								// a Set made here after an enqueue is never lost.
								m_Event.Set();
								break;
						}
					} //if not running
					return true;
				} //lock
			} // try
			finally
			{
				RestoreThreadPriority(th_prior);
			}
				
		} //RegisterMessage

		
		/// <summary>
		/// текущее количество сообщений
		/// </summary>
		public int CurrentCount
		{
			get
			{
				ThreadPriority th_prior = UpdateThreadPriority();
				try
				{
					lock (m_LockObj)
					{
						// Includes messages the worker has swapped out but not yet handled.
						return m_MessageQueue.Count + m_MessageQueue2.Count;
					} //lock
				} // try
				finally
				{
					RestoreThreadPriority(th_prior);
				}
			}
		} //CurrentCount

		/// <summary>
		/// текущее количество сообщений
		/// </summary>
		public int CurrentCountNoLock
		{
			get
			{
				// Reads both counts without the lock, so the sum may be stale while the worker
				// swaps queues.
				return m_MessageQueue.Count + m_MessageQueue2.Count;
			}
		} //CurrentCountNoLock

		public void ClearQueue()
		{
			ThreadPriority th = UpdateThreadPriority();

			try
			{
				lock (m_LockObj)
				{
					// Only the fill queue is emptied; messages already swapped into the processing
					// queue are still handled.
					m_MessageQueue.Clear();
				}
			}
			finally
			{
				RestoreThreadPriority(th);
			}
		} //ClearQueue

		
		public void Dispose()
		{
			// Set before taking the lock, so RegisterMessage rejects new messages and the worker
			// clears both queues on its next pass.
			m_tAbort = true;

			ThreadPriority th_prior = UpdateThreadPriority();

			try
			{
				lock (m_LockObj)
				{
					// With no worker, or in Release, the event is closed here. A waiting Hold
					// worker is woken so it sees the abort and closes the event itself; a HoldTmp
					// worker notices within its one-second wait.
					if (!m_tIsRunning || m_ThreadModel == EThreadModel.Release)
						CloseEvent();
					else
						if (m_ThreadModel == EThreadModel.Hold && m_Event != null)
							m_Event.Set();
				}
			} // try
			finally
			{
				RestoreThreadPriority(th_prior);
			}

		}

		// *****************************
		// Private Methods
		private void StartThread()
		{
			// Called only from RegisterMessage while it holds m_LockObj.
			CResourceCounter.CThreadStartInfo threadstartinfo = new CResourceCounter.CThreadStartInfo();
			threadstartinfo.Priority = m_tPriority;
			threadstartinfo.Invoker = invokerThreadStart;
			threadstartinfo.ModuleLogPoint = m_ModuleLogPoint;
			threadstartinfo.Name = m_Name;
			threadstartinfo.Log = m_DoLogThreads;
			ResourceCounter.StartThread(threadstartinfo);
		}

		/// <summary>
		/// Creates an event only when none exists, so repeated model changes keep the existing one.
		/// </summary>
		private void CreateEvent()
		{
			if (m_Event != null)
				return;

			m_Event = ResourceCounter.CreateEvent( false );
		}
		private void CloseEvent()
		{
			if (m_Event == null)
				return;

			ResourceCounter.DisposeEvent(ref m_Event);
		}

		private void ThreadFuncRelease()
		{
			while (true)
			{
				try
				{
					object m = null;

					ThreadPriority th_prior = UpdateThreadPriority();
					try
					{
						lock (m_LockObj)
						{
							if (m_tAbort)
							{
								m_MessageQueue.Clear();
								m_MessageQueue2.Clear();
								m_tIsRunning = false;
								break;
							}

							// With two or more messages, the whole fill queue becomes the
							// processing queue and producers get the former processing queue, so a
							// batch costs one short lock.
							if (m_MessageQueue.Count > 1)
							{
								Queue q = m_MessageQueue2;
								m_MessageQueue2 = m_MessageQueue;
								m_MessageQueue = q;
							}
							else if (m_MessageQueue.Count > 0)
							{
								// A single message is taken directly. If an earlier handler threw
								// and left messages in the processing queue, this one is appended
								// behind them to keep arrival order.
								m = m_MessageQueue.Dequeue();
								if (m_MessageQueue2.Count > 0)
									m_MessageQueue2.Enqueue(m);
							}
							else
							{
								// Cleared under the lock so that the next RegisterMessage starts a
								// new thread.
								m_tIsRunning = false;
								break;
							}
						} //lock
					} 
					finally
					{
						RestoreThreadPriority(th_prior);
					} //try-finally

					// Handlers run outside the lock; between swaps only this thread touches
					// m_MessageQueue2.
					if (m_MessageQueue2.Count > 0)
					{
						while (m_MessageQueue2.Count > 0)
						{
							m = m_MessageQueue2.Dequeue();
							m_Invoker(m);
						}
					}
					else
						m_Invoker(m);
				}
				catch (ThreadAbortException) 
				{
					// A thread abort is cancelled and the loop is left; any other handler
					// exception is swallowed and the loop continues.
					Thread.ResetAbort();
					break;
				}
				catch {}
			}
		}		
		private void ThreadFuncHold()
		{
			while (true)
			{
				try
				{
					object m = null;

					bool wait = false;

					ThreadPriority th_prior = UpdateThreadPriority();
					try
					{
						lock (m_LockObj)
						{
							if (m_tAbort)
							{
								m_MessageQueue.Clear();
								m_MessageQueue2.Clear();
								CloseEvent();
								m_tIsRunning = false;
								break;
							}

							if (m_MessageQueue.Count > 1)
							{
								Queue q = m_MessageQueue2;
								m_MessageQueue2 = m_MessageQueue;
								m_MessageQueue = q;
								wait = false;
							}
							else
								if (m_MessageQueue.Count > 0)
								{
									m = m_MessageQueue.Dequeue();
									if (m_MessageQueue2.Count > 0)
										m_MessageQueue2.Enqueue(m);
									wait = false;
								}
								else
								{
									// The reset happens under the lock, after the empty check, so
									// a message enqueued after this point sets the event and the
									// wait below returns.
									m_Event.Reset();
									wait = true;
								}
						}
					}
					finally
					{
						RestoreThreadPriority(th_prior);
					}


					if (!wait)
					{
						if (m_MessageQueue2.Count > 0)
						{
							while (m_MessageQueue2.Count > 0)
							{
								m = m_MessageQueue2.Dequeue();
								m_Invoker(m);
							}
						}
						else
							m_Invoker(m);
					}
					else
					{
						// Blocks until RegisterMessage or Dispose sets the event, then loops to
						// check the queue again.
						m_Event.WaitOne();
					}
				} //try
				catch ( ThreadAbortException ) 
				{
					Thread.ResetAbort();
					break;
				}
				catch { }
			} //while (true)
		} //ThreadFuncHold

		private void ThreadFuncHoldTmp()
		{
			// Counts one-second waits that ended without a signal; taking any message resets it to
			// zero.
			int wait_cnt = 0;
			while (true)
			{
				try
				{
					object m = null;

					bool wait = false;

					ThreadPriority th_prior = UpdateThreadPriority();
					try
					{
						lock (m_LockObj)
						{
							if (m_tAbort)
							{
								m_MessageQueue.Clear();
								m_MessageQueue2.Clear();
								CloseEvent();
								m_tIsRunning = false;
								break;
							}

							if (m_MessageQueue.Count > 1)
							{
								Queue q = m_MessageQueue2;
								m_MessageQueue2 = m_MessageQueue;
								m_MessageQueue = q;
								wait_cnt = 0;
								wait = false;
							}
							else
								if (m_MessageQueue.Count > 0)
								{
									m = m_MessageQueue.Dequeue();
									if (m_MessageQueue2.Count > 0)
										m_MessageQueue2.Enqueue(m);
									wait_cnt = 0;
									wait = false;
								}
								else
								{
									// Example: an idle worker with wait_cnt 0 resets the event and
									// waits. If 1000 ms pass with no Set, wait_cnt becomes 1 and
									// this pass exits, marking the queue stopped.
									if (wait_cnt > 0)
									{
										m_tIsRunning = false;
										break;
									}
									m_Event.Reset();
									wait = true;
								}
						}
					}
					finally
					{
						RestoreThreadPriority(th_prior);
					}


					if (!wait)
					{
						if (m_MessageQueue2.Count > 0)
						{
							while (m_MessageQueue2.Count > 0)
							{
								m = m_MessageQueue2.Dequeue();
								m_Invoker(m);
							}
						}
						else
							m_Invoker(m);
					}
					else
					{
						// WaitOne returns false on timeout; a signalled wait leaves the counter
						// unchanged.
						if (!m_Event.WaitOne(1000, false))
							wait_cnt++;
					} //if (!wait)

				}
				catch ( ThreadAbortException ) 
				{
					Thread.ResetAbort();
					break;
				}
				catch { }
			} // while (true)
		} //ThreadFuncHoldTmp

	}
}
