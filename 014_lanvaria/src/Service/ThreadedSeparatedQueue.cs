/*
 * Runs a caller-supplied handler on a worker thread for messages posted from many threads, giving
 * each posting thread its own queue and lock so producers do not contend with each other.
 * RegisterMessage bumps a registered counter and appends to the caller's queue. The worker
 * compares that counter with a written counter to decide whether to scan; it swaps out every
 * non-empty per-thread queue under that queue's lock, then handles the collected queues outside
 * any lock. Workers are started through GlobalTimer with a delay of 50, from the constructor and
 * from each worker that goes idle, rather than by incoming messages.
 */
using System;
using System.Collections;
using System.Threading;
using lanvaria.Objects;

using ResourceCounter = lanvaria.Service.CResourceCounter;



namespace lanvaria.Service
{
	public class ThreadedSeparatedQueue
	{

		// *****************************
		// Private messages to manage queue
		private class CSeparateWriter
		{
			public int Id = 0;
			public Queue MessageQueue = new Queue();
			public object Lock = new object();

			public CSeparateWriter( int id) { Id = id; }
		}

		// ****************************
		// Config Options

		private const bool m_IsUsingCache = true;

		// Do debug
		private bool m_DoLogThreads = false;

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

		private ManualResetEvent m_Event;

		// Это делегат для старта поточка
		private ThreadStart invokerRelease;
		private ThreadStart invokerHold;
		private ThreadStart invokerHoldTmp;

		private ThreadStart invokerThreadStart;

		private volatile bool m_tIsRunning = false;
		private volatile bool m_tAbort = false;
		private ThreadPriority m_tPriority = ThreadPriority.Normal;
		private bool m_tIsBackground = true;

		/// <summary>
		/// Maps thread id to writer so lookups need no lock; m_SeparatesList holds the same writers
		/// in insertion order for the worker's scan.
		/// </summary>
		private Hashtable m_SeparatesHash = Hashtable.Synchronized(new Hashtable());
		private ArrayList m_SeparatesList = new ArrayList();
		/// <summary>
		/// Registered minus written is the pending count; the worker scans the writers only while
		/// it is above zero.
		/// </summary>
		private long m_TotalMsgRegCount = 0;
		private long m_TotalMsgWriCount = 0;

		// Method to invoke when message comes
		private MethodInvokerObject m_Invoker;

		private EThreadModel m_ThreadModel;


		// *****************************
		// Public Methods
		public ThreadedSeparatedQueue( MethodInvokerObject invoker)
		{
			if ( invoker == null )
				throw new ArgumentNullException("invoker");

			m_Invoker = invoker;

			m_LockObj = new object();

			invokerRelease = new ThreadStart(ThreadFuncRelease);
			invokerHold = new ThreadStart(ThreadFuncHold);
			invokerHoldTmp = new ThreadStart(ThreadFuncHoldTmp);
			invokerThreadStart = invokerRelease;

			// The first worker is started through the timer rather than directly here.
			StartThreadTimered();
		}

		~ThreadedSeparatedQueue()
		{
			Dispose();
		}

		/// <summary>
		/// Every worker that leaves idle calls this to schedule the next start, so in Release the
		/// queues are polled at this rhythm.
		/// </summary>
		private void StartThreadTimered()
		{
			GlobalTimer.StartTimer(this, 50, new MethodInvokerSimple(StartThread), true);
		}

		private void StartThread()
		{
			CResourceCounter.CThreadStartInfo threadstartinfo = new CResourceCounter.CThreadStartInfo();
			threadstartinfo.Priority = m_tPriority;
			threadstartinfo.Invoker = invokerThreadStart;
			threadstartinfo.ModuleLogPoint = m_ModuleLogPoint;
			threadstartinfo.Name = m_Name;
			threadstartinfo.Log = m_DoLogThreads;
			ResourceCounter.StartThread(threadstartinfo);
		}

		// ******************************
		//   Private Methods
		private void CreateEvent()
		{
			if (m_Event != null)
				return;

			m_Event = ResourceCounter.CreateEvent(false);
		}
		private void CloseEvent()
		{
			if (m_Event == null)
				return;

			ResourceCounter.DisposeEvent(ref m_Event);
		}

		// *****************************
		// Private List Manipulation Methods
		private CSeparateWriter GetSeparateWriter()
		{
			// Keyed by the calling thread's id, so only that thread ever creates its entry and no
			// id gets two writers.
			int tid = Utils.GetCurrentThreadId();

			// The synchronized hashtable allows this read without SyncRoot; only the insertion
			// takes SyncRoot, together with the list add.
			CSeparateWriter sw = m_SeparatesHash[tid] as CSeparateWriter;
			if (sw != null)
				return sw;

			sw = new CSeparateWriter(tid);

			lock (m_SeparatesHash.SyncRoot)
			{
				m_SeparatesHash[tid] = sw;
				m_SeparatesList.Add(sw);
			}	

			return sw;

		}

		public bool RegisterMessage(object message)
		{
			Interlocked.Increment(ref m_TotalMsgRegCount);

			CSeparateWriter sw = GetSeparateWriter();

			// The writer's lock keeps this append from racing with the worker replacing
			// sw.MessageQueue; the message goes into whichever queue is current.
			lock (sw.Lock)
			{
				if (m_tAbort)
					return false;
				sw.MessageQueue.Enqueue(message);
			}



			// Only Hold and HoldTmp have an event; in Release, the next timed start picks the
			// message up.
			if (m_Event != null)
				m_Event.Set();

			return true;
		}

		
		/// <summary>
		/// Очищает очередь запросов, не вызывая её обработку
		/// </summary>
		public void ClearQueue()
		{
			ThreadPriority th = Utils.UpdateThreadPriority();
			try
			{
				// Each writer's queue is cleared under its own lock.
				for (int i = 0; i < m_SeparatesList.Count; i++)
				{
					CSeparateWriter sw = m_SeparatesList[i] as CSeparateWriter;
					lock (sw.Lock)
					{
						sw.MessageQueue.Clear();
					} //lock
				} //for i
			}
			finally
			{
				Utils.RestoreThreadPriority(th);
			}
		} //function ClearQueue

		
		
		
		public void Dispose()
		{
			// Each worker loop checks this flag at the top of every pass and returns.
			m_tAbort = true;

			ThreadPriority th_prior = Utils.UpdateThreadPriority();

			try
			{
				lock (m_LockObj)
				{
					if (!m_tIsRunning || m_ThreadModel == EThreadModel.Release)
						CloseEvent();
					else
						if (m_ThreadModel == EThreadModel.Hold && m_Event != null)
							m_Event.Set();
				}
			} // try
			finally
			{
				Utils.RestoreThreadPriority(th_prior);
			}

		}


		public int CurrentCount
		{
			get
			{
				// Both counters advance by one, so the difference still equals registered minus
				// written at the time of the call.
				long reg = Interlocked.Increment(ref m_TotalMsgRegCount);
				long wri = Interlocked.Increment(ref m_TotalMsgWriCount);
				
				return (int)(reg - wri);
			}
		}

		public int CurrentCountNoLock
		{
			get
			{
				return (int)(m_TotalMsgRegCount - m_TotalMsgWriCount);
			}
		}

		public EThreadModel ThreadModel
		{
			get { return m_ThreadModel; }
			// There is no running check here. Switching to Release closes the event: a HoldTmp
			// worker sees it as a null event and a Hold worker sees it through the model check.
			// Both then re-arm the timer and exit, so the next start uses the new loop.
			set 
			{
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
			}
		}
		private void ThreadFuncRelease()
		{
			while (true)
			{
				if (m_tAbort)
					return;

				try
				{

					ArrayList list = new ArrayList();

					// The scan is skipped when nothing is pending.
					if ((m_TotalMsgRegCount - m_TotalMsgWriCount) > 0)
					{

						for (int i = 0; i < m_SeparatesList.Count; i++)
						{
							CSeparateWriter sw = m_SeparatesList[i] as CSeparateWriter;
							lock (sw.Lock)
							{
								if (sw.MessageQueue.Count > 0)
								{
									// The full queue is taken and a fresh one left in place, so
									// the writer can keep posting while the worker runs handlers.
									list.Add(sw.MessageQueue);
									sw.MessageQueue = new Queue();
								}
							} //lock
						} //for i
					}

					// Release exits as soon as a pass finds nothing, after scheduling the next
					// start through the timer.
					if (list.Count == 0)
					{
						StartThreadTimered();
						break;
					}

					for(int qc = 0; qc < list.Count; qc++)
					{
						Queue q = list[qc] as Queue;

						while (q.Count > 0)
						{
							object o = q.Dequeue();

							try
							{
								m_Invoker(o);
								// Only messages whose handler returns normally are counted as
								// written; one that throws leaves the difference above zero, so
								// later passes keep scanning.
								Interlocked.Increment(ref m_TotalMsgWriCount);
							}
							catch (ThreadAbortException) { }
							catch { }
						} //while (q.Count > 0)
					} //foreach Queue
				} //try
				catch ( ThreadAbortException ) 
				{
					Thread.ResetAbort();
					break;
				}
				catch { }
			} //while (true)
		} // ThreadFuncRelease

		private void ThreadFuncHold()
		{
			while (true)
			{
				if (m_tAbort)
					return;

				try
				{

					if (m_ThreadModel == EThreadModel.Release)
					{
						StartThreadTimered();
						break;
					}

					// Reset before the scan, so a Set from RegisterMessage after this point makes
					// the wait below return early.
					m_Event.Reset();

					ArrayList list = new ArrayList();

					if ((m_TotalMsgRegCount - m_TotalMsgWriCount) > 0)
					{
						for (int i = 0; i < m_SeparatesList.Count; i++)
						{
							CSeparateWriter sw = m_SeparatesList[i] as CSeparateWriter;
							lock (sw.Lock)
							{
								if (sw.MessageQueue.Count > 0)
								{
									list.Add(sw.MessageQueue);
									sw.MessageQueue = new Queue();
								}
							} //lock
						} //for i
					}

					if (list.Count == 0)
					{
						// Waits at most 50 for a signal, then scans again.
						m_Event.WaitOne(50, false);
					}
					else
	
					for (int qc = 0; qc < list.Count; qc++)
					{
						Queue q = list[qc] as Queue;

						while (q.Count > 0)
						{
							object o = q.Dequeue();

							try
							{
								m_Invoker(o);
								Interlocked.Increment(ref m_TotalMsgWriCount);
							}
							catch (ThreadAbortException) { }
							catch { }
						} //while (q.Count > 0)
					} //foreach Queue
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
			// Counts empty passes; it is set to 2 after any work.
			int wait_cnt = 0;

			while (true)
			{
				if (m_tAbort)
					return;

				try
				{

					// Read once so the whole pass uses one event reference; null means there is no
					// event, as in Release.
					ManualResetEvent evt = m_Event;
					if (evt == null)
					{
						StartThreadTimered();
						break;
					}
					evt.Reset();


					ArrayList list = new ArrayList();

					if ((m_TotalMsgRegCount - m_TotalMsgWriCount) > 0)
					{
						for (int i = 0; i < m_SeparatesList.Count; i++)
						{
							CSeparateWriter sw = m_SeparatesList[i] as CSeparateWriter;
							lock (sw.Lock)
							{
								if (sw.MessageQueue.Count > 0)
								{
									list.Add(sw.MessageQueue);
									sw.MessageQueue = new Queue();
								}
							} //lock
						} //for i
					}

					if (list.Count == 0)
					{
						wait_cnt++;

						// Example: a worker whose first pass is empty has wait_cnt 1 and exits at
						// once. After work wait_cnt is 2, so the empty passes numbered 3 to 19
						// each wait up to 50, and the pass that reaches 20 exits.
						if (wait_cnt >= 20 || wait_cnt <= 1)
						{
							StartThreadTimered();
							break;
						}
						evt.WaitOne(50, false);
					}
					else
					{
						wait_cnt = 2;

						for (int qc = 0; qc < list.Count; qc++)
						{
							Queue q = list[qc] as Queue;

							while (q.Count > 0)
							{
								object o = q.Dequeue();

								try
								{
									m_Invoker(o);
									Interlocked.Increment(ref m_TotalMsgWriCount);
								}
								catch (ThreadAbortException) { }
								catch { }
							} //while (q.Count > 0)
						} //foreach Queue
					} //if (list.Count)
				} //try
				catch ( ThreadAbortException ) 
				{
					Thread.ResetAbort();
					break;
				}
				catch { }
			} //while (true)
		} //ThreadFuncHoldTmp


	
	}
}
