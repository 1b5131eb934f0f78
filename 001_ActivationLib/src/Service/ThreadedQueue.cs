/*
 * Runs a message handler on a worker thread. RegisterMessage enqueues under a lock and starts the
 * thread through ResourceCounter when none is running; the thread then passes each message, in
 * arrival order, to the MethodInvokerObject given to the constructor. The worker swaps the
 * incoming queue with a second one and drains that one outside the lock, so producers wait only
 * for the swap, not for the handler. ThreadModel, set before the first message, decides whether an
 * idle worker exits at once, waits for a signal or waits briefly. Dispose makes the worker clear
 * both queues and exit.
 */
using System;
using System.Collections;
using System.Threading;
using ActivationLib.Objects;
using ActivationLib.Objects.Static;

namespace ActivationLib.Service
{
	/// shared data access queue with single thread hosting - non-locking, producer-consumer queue for Write-only-once access
	internal class ThreadedQueue
	{
		#region Constants
		private const bool m_IsUsingCache = true;
		/// <summary>
		/// Release: the worker exits when the queue is empty. Hold: the worker waits on m_Event
		/// until a message or Dispose arrives. HoldTmp: the worker waits up to one second and exits
		/// after an idle timeout.
		/// </summary>
		public enum EThreadModel {Release, HoldTmp, Hold}

		// cache invoker delegates for speed
		private ThreadStart invokerRelease;
		private ThreadStart invokerHold;
		private ThreadStart invokerHoldTmp;
		#endregion

		#region Local variables
		private string m_ModuleLogPoint = "";
		private string m_Name = "";
		private bool m_DoLogThreads = false;
		private ThreadPriority m_tPriority = ThreadPriority.Normal;
		private bool m_tIsBackground = true;
		/// <summary>
		/// Thread body passed to StartThread. The ThreadModel setter chooses it, and it defaults to
		/// the Release loop, matching the default enum value of m_ThreadModel.
		/// </summary>
		private ThreadStart invokerThreadStart;

		/// <summary>
		/// Set under m_LockObj by RegisterMessage after it starts the thread, and cleared by an
		/// exiting worker under the same lock. So a message enqueued after the worker's last empty
		/// check finds the flag false and starts a new thread.
		/// </summary>
		private volatile bool m_tIsRunning = false;
		private volatile bool m_tAbort = false;
		private Objects.MethodInvokerObject m_Invoker;
		private EThreadModel m_ThreadModel;

		private object m_LockObj;
		private Queue m_MessageQueue;
		/// <summary>
		/// Only the worker thread swaps the two queue fields and reads from m_MessageQueue2.
		/// Producers and ClearQueue touch only m_MessageQueue, and only under the lock.
		/// </summary>
		private Queue m_MessageQueue2;
		private volatile bool m_UseBasicLockPriority = false;
		private ThreadPriority m_BasicLockPriority = ThreadPriority.Normal;

		private System.Threading.ManualResetEvent m_Event;
		#endregion

		#region Constructors
		public ThreadedQueue(Objects.MethodInvokerObject invoker)
		{
			if(invoker == null) {throw new ArgumentNullException("invoker");}
			m_Invoker = invoker;
			m_MessageQueue = new Queue();
			m_MessageQueue2 = new Queue();
			m_LockObj = new object();

			invokerRelease = new ThreadStart(this.ThreadFuncRelease);
			invokerHold = new ThreadStart(this.ThreadFuncHold);
			invokerHoldTmp = new ThreadStart(this.ThreadFuncHoldTmp);
			invokerThreadStart = invokerRelease;
		}

		~ThreadedQueue()
		{
			Dispose();
		}
		#endregion

		#region Public

		public void SetLogInfo(string modulelogpoint, string name, bool dolog)
		{
			m_ModuleLogPoint = modulelogpoint;
			m_Name = name;
			m_DoLogThreads = dolog;
		}

		public ThreadPriority tPriority
		{
			get
			{
				return m_tPriority;
			}
			set
			{
				m_tPriority = value;
			}

		}

		public bool tIsBackground
		{
			get
			{
				return m_tIsBackground;
			}
			set
			{
				m_tIsBackground = value;
			}

		}

		public EThreadModel ThreadModel
		{
			get
			{
				return m_ThreadModel;
			}
			set
			{
				lock(m_LockObj)
				{
					// The model can change only before the first message starts the worker.
					// Release closes m_Event, while the two waiting models create it.
					if(m_tIsRunning) {throw new Exception("Thread is already started");}
					m_ThreadModel = value;
					switch(m_ThreadModel)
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
					default:
						break;
					}
				}
			}
		}

		public bool UseBasicLockPriority
		{
			get
			{
				return m_UseBasicLockPriority;
			}
		}

		public ThreadPriority BasicLockPriority
		{
			get
			{
				return m_BasicLockPriority;
			}
		}

		/// <summary>
		/// Once called, every lock in this class is wrapped by UpdateThreadPriority and
		/// RestoreThreadPriority using this priority; no member turns it off again.
		/// </summary>
		public void SetupBasicLockPriority(ThreadPriority basic)
		{
			m_UseBasicLockPriority = true;
			m_BasicLockPriority = basic;
		}

		/// <summary>
		/// Returns the value that RestoreThreadPriority needs to undo the change. Without
		/// SetupBasicLockPriority it returns Normal, and RestoreThreadPriority ignores it.
		/// </summary>
		private ThreadPriority UpdateThreadPriority()
		{
			if(m_UseBasicLockPriority)
			{
				return Utils.UpdateThreadPriority_Basic(m_BasicLockPriority);
			}
			return ThreadPriority.Normal;
		}

		private void RestoreThreadPriority(ThreadPriority tp)
		{
			if(m_UseBasicLockPriority)
			{
				Utils.RestoreThreadPriority_Basic(tp, m_BasicLockPriority);
			}
		}

		///returns FALSE if queue is abandoned since thread is aborted
		public bool RegisterMessage(object message)
		{
			ThreadPriority oldTp = UpdateThreadPriority();
			try
			{
				lock(m_LockObj)
				{
					// After Dispose, messages are refused and the caller gets false.
					if(m_tAbort) {return false;}
					m_MessageQueue.Enqueue(message);
					if(!m_tIsRunning)
					{
						StartThread();
						m_tIsRunning = true;
					}
					else
					{
						// A running Hold or HoldTmp worker may be blocked on m_Event, so it is
						// signalled. A running Release worker picks the message up on its next
						// pass.
						switch(m_ThreadModel)
						{
						case EThreadModel.HoldTmp:
						case EThreadModel.Hold:
							m_Event.Set();
							break;
						default:
							break;
						}
					}
					return true;
				}
			}
			finally
			{
				RestoreThreadPriority(oldTp);
			}
		}

		public int CurrentCount
		{
			get
			{
				ThreadPriority oldTp = UpdateThreadPriority();
				try
				{
					lock(m_LockObj)
					{
						return m_MessageQueue.Count + m_MessageQueue2.Count;
					}
				}
				finally
				{
					RestoreThreadPriority(oldTp);
				}
			}
		}

		///unsafe access
		public int CurrentCountNoLock
		{
			get
			{
				return m_MessageQueue.Count + m_MessageQueue2.Count;
			}
		}			

		public void ClearQueue()
		{
			ThreadPriority oldTp = UpdateThreadPriority();
			try
			{
				lock(m_LockObj)
				{
					// Drops only messages the worker has not yet taken. Items already swapped into
					// m_MessageQueue2 are still handed to the invoker.
					m_MessageQueue.Clear();
				}
			}
			finally
			{
				RestoreThreadPriority(oldTp);
			}
		}

		/// <summary>
		/// m_TAbort is set before the lock is taken, so the worker sees it on its next pass and
		/// clears the queues itself. A Hold worker is woken so it can see the flag, and a HoldTmp
		/// worker notices it within its one-second wait. With no thread running, or in Release
		/// mode, the event is closed here. The finalizer also calls this.
		/// </summary>
		public void Dispose()
		{
			m_tAbort = true;
			ThreadPriority oldTp = UpdateThreadPriority();
			try
			{
				lock(m_LockObj)
				{
					if(!m_tIsRunning || m_ThreadModel == EThreadModel.Release) {CloseEvent();}
					else
					{
						switch(m_ThreadModel)
						{
						case EThreadModel.HoldTmp:
							break;
						case EThreadModel.Hold:
							if(m_Event != null) {m_Event.Set();}
							break;
						default:
							break;
						}
					}
				}
			}
			finally
			{
				RestoreThreadPriority(oldTp);
			}
		}
		#endregion

		#region Private
		private void StartThread()
		{
			ResourceCounter.CThreadStartInfo Info = new ResourceCounter.CThreadStartInfo();
			Info.Priority = m_tPriority;
			Info.Invoker = invokerThreadStart;
			Info.ModuleLogPoint = m_ModuleLogPoint;
			Info.Name = m_Name;
			Info.Log = m_DoLogThreads;
			ResourceCounter.StartThread(Info);
		}

		private void CreateEvent() 
		{ 
			if(m_Event != null) {return;}
			m_Event = ResourceCounter.CreateEvent(false); 
		}

		private void CloseEvent() 
		{ 
			if(m_Event == null) {return;}
			ResourceCounter.DisposeEvent(ref m_Event); 
		}

		private void ThreadFuncRelease()
		{
			object curobj;
			ThreadPriority oldTp;
			Queue tmpQ;
			while(true)
			{
				// An exception from the invoker is swallowed and the loop goes on. A
				// ThreadAbortException is reset and ends the thread.
				try
				{
					curobj = null;
					oldTp = UpdateThreadPriority();
					try
					{
						lock(m_LockObj)
						{
							if(m_tAbort)
							{
								m_MessageQueue.Clear();
								m_MessageQueue2.Clear();
								m_tIsRunning = false;
								return;
							}
							// Items left in m_MessageQueue2, for example after the invoker threw,
							// are drained before any new swap. Two or more waiting messages move
							// in one swap, and a single one is dequeued directly.
							if(m_MessageQueue2.Count > 0) {}
							else if(m_MessageQueue.Count > 1)
							{
								tmpQ = m_MessageQueue2;
								m_MessageQueue2 = m_MessageQueue;
								m_MessageQueue = tmpQ;
							}
							else if(m_MessageQueue.Count > 0)
							{
								curobj = m_MessageQueue.Dequeue();
							}
							else
							{
								// Cleared under the lock, so the next RegisterMessage starts a new
								// thread.
								m_tIsRunning = false;
								return;
							}
						}
					}
					finally
					{
						RestoreThreadPriority(oldTp);
					}
					if(m_MessageQueue2.Count > 0)
					{
						while(m_MessageQueue2.Count > 0)
						{
							curobj = m_MessageQueue2.Dequeue();
							// Called outside the lock, so producers keep enqueuing while the
							// handler runs.
							m_Invoker(curobj);
						}
					}
				else {m_Invoker(curobj);}
				}
				catch (ThreadAbortException) {Thread.ResetAbort(); return;}
				catch {}
			}
		}
		private void ThreadFuncHold()
		{
			object curobj;
			bool tEventRST;
			ThreadPriority oldTp;
			Queue tmpQ;
			while(true)
			{
				try
				{
					curobj = null;
					tEventRST = false;
					oldTp = UpdateThreadPriority();
					try
					{
						lock(m_LockObj)
						{
							if(m_tAbort)
							{
								m_MessageQueue.Clear();
								m_MessageQueue2.Clear();
								CloseEvent();
								m_tIsRunning = false;
								return;
							}
							if(m_MessageQueue2.Count > 0) {}
							else if(m_MessageQueue.Count > 1)
							{
								tmpQ = m_MessageQueue2;
								m_MessageQueue2 = m_MessageQueue;
								m_MessageQueue = tmpQ;
								tEventRST = false;
							}
							else if(m_MessageQueue.Count > 0)
							{
								curobj = m_MessageQueue.Dequeue();
								tEventRST = false;
							}
							else 
							{
								// The reset happens under the lock. A RegisterMessage that
								// enqueues after this point sets the event again, so WaitOne
								// returns at once instead of missing the message.
								m_Event.Reset();
								tEventRST = true;
							}
						}
					}
					finally
					{
						RestoreThreadPriority(oldTp);
					}
					if(!tEventRST)
					{
						if(m_MessageQueue2.Count > 0)
						{
							while(m_MessageQueue2.Count > 0)
							{
								curobj = m_MessageQueue2.Dequeue();
								m_Invoker(curobj);
							}
						}
						else {m_Invoker(curobj);}
					}
					else {m_Event.WaitOne();}
				}
				catch (ThreadAbortException) {Thread.ResetAbort(); return;}
				catch {}
			}
		}
		private void ThreadFuncHoldTmp()
		{
			int timeoutcounter = 0;
			object curobj;
			bool tEventRST;
			ThreadPriority oldTp;
			Queue tmpQ;
			while(true)
			{
				try
				{
					curobj = null;
					tEventRST = false;
					oldTp = UpdateThreadPriority();
					try
					{
						lock(m_LockObj)
						{
							if(m_tAbort)
							{
								m_MessageQueue.Clear();
								m_MessageQueue2.Clear();
								CloseEvent();
								m_tIsRunning = false;
								return;
							}
							if(m_MessageQueue2.Count > 0) {}
							else if(m_MessageQueue.Count > 1)
							{
								tmpQ = m_MessageQueue2;
								m_MessageQueue2 = m_MessageQueue;
								m_MessageQueue = tmpQ;
								timeoutcounter = 0;
								tEventRST = false;
							}
							else if(m_MessageQueue.Count > 0)
							{
								curobj = m_MessageQueue.Dequeue();
								timeoutcounter = 0;
								tEventRST = false;
							}
							else 
							{
								// Exits only after a wait has timed out and the queue is still
								// empty; any message resets timeoutcounter to 0. For example, the
								// first empty pass waits 1000 ms, the timeout raises
								// timeoutcounter to 1, and the next empty pass returns.
								if(timeoutcounter > 0)
								{
									m_tIsRunning = false;
									return;
								}
								m_Event.Reset();
								tEventRST = true;
							}
						}
					}
					finally
					{
						RestoreThreadPriority(oldTp);
					}
					if(!tEventRST)
					{
						if(m_MessageQueue2.Count > 0)
						{
							while(m_MessageQueue2.Count > 0)
							{
								curobj = m_MessageQueue2.Dequeue();
								m_Invoker(curobj);
							}
						}
						else {m_Invoker(curobj);}
					}
					else
					{
						// The one-second limit also lets this thread see m_tAbort after Dispose,
						// which does not signal the event in this model.
						if(!m_Event.WaitOne(1000, false)) {timeoutcounter++;}
					}
				}
				catch (ThreadAbortException) {Thread.ResetAbort(); return;}
				catch {}
			}
		}
		#endregion
	}
}
