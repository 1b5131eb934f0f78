using System;
using System.Collections;
using System.Threading;

using ActivationLib.Objects;

namespace ActivationLib.Service
{
	/// <summary>Represents a class with RegisterMessage method. Incoming messages are queued to processing. 
	/// Internal queue implemented with the Separates. Invoked method is calling externally and supporting thread functions.</summary>
	internal class ThreadedSeparatedQueue
	{
		#region Constants
		private const bool m_IsUsingCache = true;
		#endregion

		#region Class variables
		private bool m_DoLogThreads = false;				// whether log threads or not
		private string m_ModuleLogPoint = "";				// point where to log
		private string m_Name = "";							// name of threaded queue

		private ThreadPriority m_tPriority = ThreadPriority.Normal;		// priority for processing thread
		private bool m_tIsBackground = true;				// is processing thread background

		/// <summary>
		/// Entries are never removed. The hash serves lookup by thread id, and the list serves
		/// index iteration by the worker.
		/// </summary>
		private Hashtable m_SeparatesHash = Hashtable.Synchronized(new Hashtable());		// ids collection
		private ArrayList m_SeparatesList = new ArrayList();				// threads collection

		private object m_LockObj;
		private ManualResetEvent m_Event;
		private ThreadStart invokerRelease;				// method member for ReleaseMode
		private ThreadStart invokerHold;					// method member for HoldMode
		private ThreadStart invokerHoldTmp;					// method member for HoldModeLimited
		private ThreadStart invokerThreadStart = null;		// selected method member
		private volatile bool m_tIsRunning = false;			// is processing thread running
		private volatile bool m_tAbort = false;				// abort attempt

		private MethodInvokerObject m_Invoker;				// invoker object
		private EThreadModel m_ThreadModel = EThreadModel.Release;		// thread model
		private long m_TotalMsgRegCount = 0L;				// registered messages count
		private long m_TotalMsgWriCount = 0L;				// processed messages count
		#endregion

		#region Structures
		/// <summary>Represents a structure for datathread</summary>
		private class CSeparateWriter
		{
			public int Id;										// thread id
			public Queue MessageQueue = new Queue();			// messages queue
			public object Lock = new object();	// lock object

			public CSeparateWriter(int id)
			{
				Id = id;
			}
		}
		#endregion

		#region Enums
		/// <remarks>Enumerates event thread model</remarks>
		public enum EThreadModel : int
		{
			/// <remarks>Every event makes new async processing thread</remarks>
			Release = 0,
			/// <remarks>Processing thread is allocating for some time after last event. after checking the emptiness allocated thread is closing to reduce thread usage</remarks>
			HoldTmp = 1,
			/// <remarks>Processing thread is opened all the time but event procrssing is still async</remarks>
			Hold = 2
		}
		#endregion

		/// <remarks>Initializes instance variables</remarks>
		/// <param name="invoker">MethodInvokerObject</param>
		public ThreadedSeparatedQueue(MethodInvokerObject invoker)
		{
			if (invoker == null)
			{
				throw new ArgumentNullException("invoker");
			}

			m_Invoker = invoker;
			m_LockObj = new object();

			invokerRelease = new ThreadStart(ThreadFuncRelease);
			invokerHold = new ThreadStart(ThreadFuncHold);
			invokerHoldTmp = new ThreadStart(ThreadFuncHoldTmp);
			invokerThreadStart = invokerRelease;

			// Priority, model and log info are read when StartThread runs, not here, so setters
			// called after construction still apply.
			StartThreadTimered();
		}

		/// <summary>Calls Dispose</summary>
		~ThreadedSeparatedQueue()
		{
			Dispose();
		}

		/// <remarks>Sets the logging information</remarks>
		/// <param name="modulelogpoint">Point where to log</param>
		/// <param name="name">Name of the queue</param>
		/// <param name="dolog">Whether to log threads</param>
		public void SetLogInfo(string modulelogpoint, string name, bool dolog)
		{
			m_ModuleLogPoint = modulelogpoint;
			m_Name = name;
			m_DoLogThreads = dolog;
		}

		/// <summary>Priority for new event thread</summary>
		public ThreadPriority tPriority
		{
			get { return m_tPriority; }
			set { m_tPriority = value; }
		}

		/// <summary>Is background for new event thread</summary>
		public bool tIsBackground
		{
			get { return m_tIsBackground; }
			set { m_tIsBackground = value; }
		}

		/// <remarks>Sets or gets a value that determines thread model for invoking events</remarks>
		public EThreadModel ThreadModel
		{
			get
			{
				return m_ThreadModel;
			}
			set
			{
				m_ThreadModel = value;
				// The selected function takes effect at the next StartThread. A worker that is
				// already running keeps its own function.
				switch (m_ThreadModel)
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
				}
			}
		}

		/// <remarks>Gets a thread-unique Internal queue</remarks>
		/// <returns>An Internal queue respective to current thread</returns>
		private CSeparateWriter GetSeparateWriter()
		{
			int id = Utils.GetCurrentThreadId();
			CSeparateWriter writerObj = m_SeparatesHash[id] as CSeparateWriter;

			if (writerObj != null)
			{
				return writerObj;
			}

			writerObj = new CSeparateWriter(id);

			// Only the calling thread ever adds its own id, so the lookup above needs no second
			// check. The lock keeps the hash and list entries added together.
			lock (m_SeparatesHash.SyncRoot)
			{
				m_SeparatesHash[id] = writerObj;
				m_SeparatesList.Add(writerObj);
			}

			return writerObj;
		}

		/// <remarks>Registers a message to queue thread-safely and starts processing thread if not working yet</remarks>
		/// <param name="message">An object to process async</param>
		/// <returns>Returns successfulness</returns>
		public bool RegisterMessage(object message)
		{
			Interlocked.Increment(ref m_TotalMsgRegCount);

			CSeparateWriter separateWriter = GetSeparateWriter();

			lock (separateWriter.Lock)
			{
				// Once disposal has begun, the message is refused and false is returned.
				if (!m_tAbort)
				{
					separateWriter.MessageQueue.Enqueue(message);
				}
				else
				{
					return false;
				}
			}

			// The event exists only in the Hold and HoldTmp models. In Release the timer-started
			// worker finds the messages instead.
			if (m_Event != null)
			{
				m_Event.Set();
			}
			return true;
		}

		/// <summary>Gets count of messages between registered and processed</summary>
		public int CurrentCount
		{
			get
			{
				long reg = Interlocked.Increment(ref m_TotalMsgRegCount);
				long wri = Interlocked.Increment(ref m_TotalMsgWriCount);

				return (int)(reg - wri);
			}
		}

		/// <summary>Gets last count of messages between registered and processed</summary>
		public int CurrentCountNoLock
		{
			get
			{
				// Reads both counters without Interlocked, so the result may be slightly out of
				// date.
				return (int)(m_TotalMsgRegCount - m_TotalMsgWriCount);
			}
		}

		/// <remarks>Clears queue. All messages in queue are dumped</remarks>
		public void ClearQueue()
		{
			// The priority is raised for the clearing pass and always restored in finally.
			ThreadPriority threadpriority = Utils.UpdateThreadPriority();

			try
			{
				for (int i = 0; i < m_SeparatesList.Count; i++)
				{
					CSeparateWriter separateWriter = m_SeparatesList[i] as CSeparateWriter;

					lock (separateWriter.Lock)
					{
						separateWriter.MessageQueue.Clear();
					}
				}
			}
			finally
			{
				Utils.RestoreThreadPriority(threadpriority);
			}
		}

		/// <remarks>Disposes queue. Signals processing thread to stop.</remarks>
		public void Dispose()
		{
			// The flag is set first so that workers and RegisterMessage calls seen afterwards
			// stop.
			m_tAbort = true;
			ThreadPriority threadpriority = Utils.UpdateThreadPriority();

			try
			{
				lock (m_LockObj)
				{
					// With no worker running, or in Release mode, nothing waits on the event, so
					// it is closed directly.
					if (!m_tIsRunning || m_ThreadModel == EThreadModel.Release)
					{
						CloseEvent();
					}
					else
					{
						switch (m_ThreadModel)
						{
							case EThreadModel.Hold:
								if (m_Event != null)
								{
									// Wakes the waiting Hold worker so that it sees m_tAbort
									// without waiting out its timeout.
									m_Event.Set();
								}
								break;
						}
					}
				}
			}
			finally
			{
				Utils.RestoreThreadPriority(threadpriority);
			}
		}
		
		#region Thread control

		/// <summary>Schedules the start of a processing thread by the global timer</summary>
		private void StartThreadTimered()
		{
			GlobalTimer.StartTimer(this, 50d, new MethodInvokerSimple(StartThread), true);
		}

		private void StartThread()
		{
			ResourceCounter.CThreadStartInfo threadStartInfo = new ResourceCounter.CThreadStartInfo();
			threadStartInfo.Priority = m_tPriority;
			threadStartInfo.Invoker = invokerThreadStart;
			threadStartInfo.ModuleLogPoint = this.m_ModuleLogPoint;
			threadStartInfo.Name = this.m_Name;
			threadStartInfo.Log = this.m_DoLogThreads;

			ResourceCounter.StartThread(threadStartInfo);
		}

		/// <summary>Creates event if not created</summary>
		private void CreateEvent()
		{
			if (m_Event != null)
			{
				return;
			}
			m_Event = ResourceCounter.CreateEvent(false);
		}

		/// <summary>Closes event if has allocated the event</summary>
		private void CloseEvent()
		{
			if (m_Event == null)
			{
				return;
			}
			ResourceCounter.DisposeEvent(ref m_Event);
		}
		#endregion


		#region Thread functions
		/// <summary>Release mode thread function, every event is handled by a new thread </summary>
		private void ThreadFuncRelease()
		{
			while (true)
			{
				if (m_tAbort)
				{
					return;
				}

				try
				{
					ArrayList batchOfQueues = new ArrayList();

					// Skips scanning every writer when the counters show nothing pending.
					if (m_TotalMsgRegCount - m_TotalMsgWriCount > 0L)
					{
						for (int i = 0; i < m_SeparatesList.Count; i++)
						{
							CSeparateWriter separateWriter = m_SeparatesList[i] as CSeparateWriter;

							lock (separateWriter.Lock)
							{
								if (separateWriter.MessageQueue.Count > 0)
								{
									// The filled queue is detached and replaced while the lock is
									// held, so the handler runs outside the lock and senders can
									// keep enqueuing. The detached queue then belongs to the
									// worker alone.
									batchOfQueues.Add(separateWriter.MessageQueue);
									separateWriter.MessageQueue = new Queue();
								}
							}
						}
					}

					// With nothing pending, a new start is scheduled on the global timer and this
					// thread exits, so a Release worker lives only for one burst.
					if (batchOfQueues.Count == 0)
					{
						StartThreadTimered();
						break;
					}

					for (int i = 0; i < batchOfQueues.Count; i++)
					{
						Queue messagesQueue = batchOfQueues[i] as Queue;
						while (messagesQueue.Count > 0)
						{
							object message = messagesQueue.Dequeue();
							try
							{
								m_Invoker.Invoke(message);
								// Counts a message only after the handler returns. Handler
								// exceptions are swallowed so that one message cannot stop the
								// rest of the batch.
								Interlocked.Increment(ref m_TotalMsgWriCount);
							}
							catch (ThreadAbortException)
							{
							}
							catch
							{
							}
						}
					}
				}
				catch (ThreadAbortException)
				{
					// Cancels the abort so the thread leaves through break instead of being torn
					// down.
					Thread.ResetAbort();
					break;
				}
				catch
				{
				}
			}
		}

		/// <summary>Continuous mode thread function, processing thread is awaking by new event </summary>
		private void ThreadFuncHold()
		{
			while (true)
			{
				if (m_tAbort)
				{
					return;
				}

				try
				{
					// The event is reset before the scan so that a Set arriving mid-scan is not
					// lost.
					ManualResetEvent evt = m_Event;
					if (evt == null)
					{
						StartThreadTimered();
						break;
					}
					evt.Reset();

					ArrayList batchOfQueues = new ArrayList();

					if (m_TotalMsgRegCount - m_TotalMsgWriCount > 0L)
					{
						for (int i = 0; i < m_SeparatesList.Count; i++)
						{
							CSeparateWriter separateWriter = m_SeparatesList[i] as CSeparateWriter;

							lock (separateWriter.Lock)
							{
								if (separateWriter.MessageQueue.Count > 0)
								{
									batchOfQueues.Add(separateWriter.MessageQueue);
									separateWriter.MessageQueue = new Queue();
								}
							}
						}
					}

					if (batchOfQueues.Count == 0)
					{
						// The 50 ms timeout also limits how long the loop takes to notice
						// m_tAbort.
						evt.WaitOne(50, false);
						continue;
					}

					for (int i = 0; i < batchOfQueues.Count; i++)
					{
						Queue messagesQueue = batchOfQueues[i] as Queue;
						while (messagesQueue.Count > 0)
						{
							object message = messagesQueue.Dequeue();
							try
							{
								m_Invoker.Invoke(message);
								Interlocked.Increment(ref m_TotalMsgWriCount);
							}
							catch (ThreadAbortException)
							{
							}
							catch
							{
							}
						}
					}
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
					break;
				}
				catch
				{
				}
			}
		}

		/// <summary>Limited hold mode thread function, processing thread is holding for a short while waiting for awakening by event. 
		/// If not awaked in a few periods thread is closing. New even starts a new thread.</summary>
		private void ThreadFuncHoldTmp()
		{
			int retryCount = 0;

			while (true)
			{
				if (m_tAbort)
				{
					return;
				}

				try
				{
					// The event is reset before the scan, not after it. A Set from RegisterMessage
					// during the scan then survives and makes the next wait return at once.
					ManualResetEvent evt = m_Event;
					if (evt == null)
					{
						StartThreadTimered();
						break;
					}
					evt.Reset();

					ArrayList batchOfQueues = new ArrayList();

					if (m_TotalMsgRegCount - m_TotalMsgWriCount > 0L)
					{
						for (int i = 0; i < m_SeparatesList.Count; i++)
						{
							CSeparateWriter separateWriter = m_SeparatesList[i] as CSeparateWriter;

							lock (separateWriter.Lock)
							{
								if (separateWriter.MessageQueue.Count > 0)
								{
									batchOfQueues.Add(separateWriter.MessageQueue);
									separateWriter.MessageQueue = new Queue();
								}
							}
						}
					}
					
					if (batchOfQueues.Count == 0)
					{
						retryCount++;

						// retryCount is 0 on entry, so an empty first pass ends the thread at
						// once. After a batch it is 2, so idle passes 3 to 19 each wait up to 50
						// ms, about 850 ms in all, before the thread exits at 20.
						if ((retryCount >= 20) || (retryCount <= 1))
						{
							StartThreadTimered();
							break;
						}

						evt.WaitOne(50, false);
						continue;
					}

					// Keeps the thread holding after work so that the next empty pass waits
					// instead of exiting.
					retryCount = 2;

					for (int i = 0; i < batchOfQueues.Count; i++)
					{
						Queue messagesQueue = batchOfQueues[i] as Queue;
						while (messagesQueue.Count > 0)
						{
							object message = messagesQueue.Dequeue();

							try
							{
								m_Invoker.Invoke(message);
								Interlocked.Increment(ref m_TotalMsgWriCount);
							}
							catch (ThreadAbortException)
							{
							}
							catch
							{
							}
						}
					}
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
					break;
				}
				catch
				{
				}
			}
		}
		#endregion
	}
}
