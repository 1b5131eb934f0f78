/*
 * Runs queued messages through subscriber callbacks on a bounded set of worker threads started
 * through ResourceCounter. Producers add to one queue under m_LockObj. Workers drain a second
 * queue under m_LockInsideObj and swap the two when the second one runs dry, so they take the
 * producer lock once per batch instead of once per message. Every path that needs both locks takes
 * m_LockInsideObj first. In single-subscriber mode each subscriber numbers its messages and
 * handles them strictly in index order, one thread at a time, parking any that arrive early or
 * while another thread is inside.
 */
using System;
using System.Collections;
using System.Threading;

namespace ActivationLib.Service
{
	internal class ThreadedSubscribedQueue
	{
		#region Static constants

		private const bool m_IsUsingCache = true;

		private string					m_ModuleLogPoint = "";
		private string					m_Name = "";
		private bool					m_DoLogThreads = false;
		private Queue					m_MessageQueue = new Queue();
		private Queue					m_MessageQueue2 = new Queue();
		private Object					m_LockObj = new Object();
		private Object					m_LockInsideObj = new Object();
		/// <summary>
		/// The effective cap is m_BasicMaxThreadCount plus the net of IncrementMaxThreadCount and
		/// DecrementMaxThreadCount calls; SetMaxThreadCount keeps that difference.
		/// </summary>
		private volatile int			m_CurrentMaxThreadCount = 2;
		private volatile int			m_BasicMaxThreadCount = 2;
		private volatile bool			m_SingleSubscriberThread = true;
		private ThreadStart				invokerRelease = null;
		private ThreadStart				invokerThreadStart = null;
		/// <summary>
		/// Raised by the thread that calls StartThread, while it holds m_LockObj. Lowered by a
		/// worker, under the same lock, just before the worker exits.
		/// </summary>
		private volatile int			m_tRunningCount = 0;
		private Hashtable				m_Subscribers = new Hashtable();
		private ThreadPriority			m_tPriority = ThreadPriority.Normal;
		private bool					m_tIsBackground = true;
		/// <summary>
		/// Set by Dispose. Once it is set, RegisterMessageFor refuses new messages, and each worker
		/// clears m_MessageQueue and exits the next time it finds m_MessageQueue2 empty.
		/// </summary>
		private volatile bool			m_tAbort = false;
		private volatile bool			m_UseBasicLockPriority = false;
		private ThreadPriority			m_BasicLockPriority = ThreadPriority.Normal;
		// Payload given to queued messages emptied by ClearQueue in single-subscriber mode, so
		// their indexes are still consumed in order without invoking the subscriber.
		private static readonly Object	m_ClearedMessage = new Object();

		#endregion


		#region Public contructors/destructor

		public ThreadedSubscribedQueue(int maxthreadcount, bool singlesubscriberthread)
		{
			m_CurrentMaxThreadCount = maxthreadcount;
			m_BasicMaxThreadCount = maxthreadcount;
			m_SingleSubscriberThread = singlesubscriberthread;
			invokerRelease = new ThreadStart( ThreadFuncRelease );
			invokerThreadStart = invokerRelease;
		}

		#endregion


		#region Public properties

		public string ModuleLogPoint
		{
			get { return m_ModuleLogPoint; }
		}

		public string Name
		{
			get { return m_Name; }
		}

		public bool DoLogThreads
		{
			get { return m_DoLogThreads; }
		}	

		public void SetLogInfo(string modulelogpoint, string name, bool dolog)
		{
			m_ModuleLogPoint = modulelogpoint;
			m_Name = name;
			m_DoLogThreads = dolog;
		}

		public ThreadPriority tPriority
		{
			get { return m_tPriority; }
			set
			{ m_tPriority = value; }
		}

		public bool tIsBackground
		{
			get { return m_tIsBackground; }
			set
			{
				m_tIsBackground = value;
			}
		}

		public bool UseBasicLockPriority
		{
			get { return m_UseBasicLockPriority; }
		}

		public ThreadPriority BasicLockPriority
		{
			get { return m_BasicLockPriority; }
		}

		public void SetupBasicLockPriority(ThreadPriority basic)
		{
			m_UseBasicLockPriority = true;
			m_BasicLockPriority = basic;
		}

		/// <summary>
		/// Returns the value that callers pass back to RestoreThreadPriority in their finally
		/// blocks. Without a basic lock priority it returns Normal, and the restore does nothing.
		/// </summary>
		private ThreadPriority UpdateThreadPriority()
		{
			if (m_UseBasicLockPriority)
			{
				return ActivationLib.Objects.Utils.UpdateThreadPriority_Basic(m_BasicLockPriority);
			}
			else
			{
				return ThreadPriority.Normal;
			}
		}

		private void RestoreThreadPriority(ThreadPriority tp)
		{
			if (m_UseBasicLockPriority)
			{
				ActivationLib.Objects.Utils.RestoreThreadPriority_Basic(tp, m_BasicLockPriority);
			}
		}

		public int CurrentQueueLength
		{
			get 
			{
				return m_MessageQueue.Count + m_MessageQueue2.Count;
			}
		}

		public void ClearQueue()
		{
			ThreadPriority tp = UpdateThreadPriority();
			try
			{
				// Taking m_LockInsideObj first waits for any worker that is busy swapping or
				// dequeuing, so both buffers are emptied (in single-subscriber mode, their payloads
				// dropped) once this returns. Messages parked in subscriber delayed lists are not
				// touched.
				lock (m_LockInsideObj)
				{
					lock (m_LockObj)
					{
						// Removing entries would leave a gap in a subscriber's indexes. Every
						// later message for that subscriber would then wait in its delayed list
						// for an index that never comes.
						if (m_SingleSubscriberThread)
						{
							foreach (COrientedMessage queued in m_MessageQueue)
								queued.Message = m_ClearedMessage;
							foreach (COrientedMessage queued in m_MessageQueue2)
								queued.Message = m_ClearedMessage;
						}
						else
						{
							m_MessageQueue.Clear();
							m_MessageQueue2.Clear();
						}
					}
				}
			}
			finally
			{
				RestoreThreadPriority(tp);
			}
		}

		public int CurrentSubscriberCount
		{
			get { return m_Subscribers.Count; }
		}

		public int CurrentThreadCount
		{
			get { return m_tRunningCount; }
		}

		public int IncrementMaxThreadCount()
		{
			ThreadPriority tp = UpdateThreadPriority();
			try
			{
				lock (m_LockObj)
				{
					// Post-increment, so the caller gets the cap as it was before the call. At
					// most one extra worker is started here, and only if messages are waiting.
					int	ret = m_CurrentMaxThreadCount++;
					if ((m_tRunningCount < m_CurrentMaxThreadCount) && (m_MessageQueue.Count + m_MessageQueue2.Count > 0))
					{
						StartThread();
						m_tRunningCount++;
					}
					return ret;
				}
			}
			finally
			{
				RestoreThreadPriority(tp);
			}
		}

		public int DecrementMaxThreadCount()
		{
			ThreadPriority tp = UpdateThreadPriority();
			try
			{
				lock (m_LockObj)
				{
					// Running workers are not stopped here. A worker over the cap exits the next
					// time it refills from m_MessageQueue.
					return m_CurrentMaxThreadCount--;
				}
			}
			finally
			{
				RestoreThreadPriority(tp);
			}
		}

		public void SetMaxThreadCount(int x)
		{
			ThreadPriority tp = UpdateThreadPriority();
			try
			{
				lock (m_LockObj)
				{
					int oldmax = m_CurrentMaxThreadCount;
					// Example: basic 2 and current 4 give inccount 2. Calling with x = 6 makes
					// basic 6 and current 8. oldmax 4 is not above 6, so workers are started, one
					// per message in m_MessageQueue, until 8 are running.
					int inccount = m_CurrentMaxThreadCount - m_BasicMaxThreadCount;
					m_BasicMaxThreadCount = x;
					m_CurrentMaxThreadCount = x + inccount;
					// If the cap shrinks, no workers are started; any excess workers exit on their
					// own as DecrementMaxThreadCount describes.
					if (oldmax > x)
						return;
					int messagecount = m_MessageQueue.Count;
					while ((m_tRunningCount < m_CurrentMaxThreadCount) && (messagecount > 0))
					{
						StartThread();
						m_tRunningCount++;
						messagecount--;
					}
				}
			}
			finally
			{
				RestoreThreadPriority(tp);
			}
		}

		public int GetCurrentMaxThreadCount()
		{
			return m_CurrentMaxThreadCount;
		}

		public int GetBasicMaxThreadCount()
		{
			return m_BasicMaxThreadCount;
		}

		public void Subscribe(Guid id, ActivationLib.Objects.MethodInvokerObject invoker)
		{
			ISubscriber msubscriber = null;
			if (m_SingleSubscriberThread)
			{
				msubscriber = new CSubscriberSingle(id, invoker);
			}
			else
			{
				msubscriber = new CSubscriberMulti(id, invoker);
			}
			lock (m_Subscribers.SyncRoot)
			{
				ISubscriber exisingsubscriber = m_Subscribers[id] as ISubscriber;
				if (exisingsubscriber != null)
				{
					exisingsubscriber.UpdateInvoker(invoker);
				}
				else
				{
					m_Subscribers[id] = msubscriber;
				}
			}
		}

		public void Unsubscribe(Guid id)
		{
			lock (m_Subscribers.SyncRoot)
			{
				m_Subscribers.Remove(id);
			}
		}

		/// <summary>
		/// Returns false after Dispose or when the id has no subscriber, and true once the message
		/// is queued or parked.
		/// </summary>
		public bool RegisterMessageFor(Guid subscriberid, Object message)
		{
			bool ret = false;
			ThreadPriority tp = UpdateThreadPriority();
			try
			{
				lock (m_LockObj)
				{
					if (m_tAbort)
						return false;
					ISubscriber msubscriber = m_Subscribers[subscriberid] as ISubscriber;
					if (msubscriber == null)
						return false;
					// Runs under m_LockObj, so in single-subscriber mode indexes from concurrent
					// producers are handed out one after another without gaps.
					COrientedMessage mmessage = msubscriber.BuildMessage(message);
					if (m_SingleSubscriberThread)
					{
						// When no backlog would be bypassed and a thread is already handling this
						// subscriber, the message goes straight into that subscriber's delayed
						// list. That thread drains it once the message's turn comes, so it never
						// passes through the queues.
						if ((m_MessageQueue.Count == 0) || (m_tRunningCount < m_CurrentMaxThreadCount))
						{
							if (msubscriber.CheckPutDelayed(mmessage))
								return true;
						}
					}
					m_MessageQueue.Enqueue(mmessage);
					if (m_tRunningCount < m_CurrentMaxThreadCount)
					{
						StartThread();
						m_tRunningCount++;
					}
					ret = true;
				}
			}
			finally
			{
				RestoreThreadPriority(tp);
			}
			return ret;
		}

		public void Dispose()
		{
			m_tAbort = true;
		}

		/// <summary>
		/// Returns null for an unknown id and in multi-subscriber mode. PerformMessage and
		/// CheckPutDelayed change the delayed list only while holding this lock, so a caller
		/// reading that list should hold it too.
		/// </summary>
		public object GetSubscriberQueueLock(Guid subscriberid)
		{
			CSubscriberSingle msubscriber = m_Subscribers[subscriberid] as CSubscriberSingle;
			if (msubscriber == null)
				return null;
			return msubscriber.GetLockObject();
		}

		public ArrayList GetSubscriberDelayedQueue(Guid subscriberid)
		{
			CSubscriberSingle msubscriber = m_Subscribers[subscriberid] as CSubscriberSingle;
			if (msubscriber == null)
				return null;
			return msubscriber.GetDelayedQueue();
		}

		#endregion


		#region Private methods

		private void StartThread()
		{
			ResourceCounter.CThreadStartInfo stinfo = new ResourceCounter.CThreadStartInfo();
			stinfo.Priority = m_tPriority;
			stinfo.Invoker = invokerThreadStart;
			stinfo.ModuleLogPoint = m_ModuleLogPoint;
			stinfo.Name = m_Name;
			stinfo.Log = m_DoLogThreads;
			ResourceCounter.StartThread(stinfo);
		}

		/// <summary>
		/// Worker loop. It takes the next message from m_MessageQueue2, refilling that queue from
		/// m_MessageQueue when it is empty, and then dispatches the message outside both locks. The
		/// thread ends when it is aborted, when it is over the cap, or when no messages remain.
		/// </summary>
		private void ThreadFuncRelease()
		{
			COrientedMessage message = null;
			while (true)
			{
				try
				{
					message = null;
					lock (m_LockInsideObj)
					{
						if (m_MessageQueue2.Count > 0)
						{
							message = m_MessageQueue2.Dequeue() as COrientedMessage;
						}
						else 
						{
							ThreadPriority tp = UpdateThreadPriority();
							try
							{
								lock (m_LockObj)
								{
									if (m_tAbort)
									{
										m_tRunningCount--;
										m_MessageQueue.Clear();
										break;
									}
									if (m_tRunningCount > m_CurrentMaxThreadCount)
									{
										m_tRunningCount--;
										break;
									}
									// With two or more waiting messages the queues are swapped, so
									// this worker and any others drain the whole batch through
									// m_LockInsideObj alone. A single message is taken directly.
									int messages = m_MessageQueue.Count;
									if (messages > 1)
									{
										Queue temp = m_MessageQueue2;
										m_MessageQueue2 = m_MessageQueue;
										m_MessageQueue = temp;
										message = m_MessageQueue2.Dequeue() as COrientedMessage;
									}
									else if (messages > 0)
									{
										message = m_MessageQueue.Dequeue() as COrientedMessage;
									}
									else //nothing to process, or another thread just prepared something
									{
										m_tRunningCount--;
										break;
									}
									if (message == null)
										continue;
								}
							}
							finally
							{
								RestoreThreadPriority(tp);
							}
						}
					}
					// The subscriber is looked up at dispatch time, so a message for an id
					// unsubscribed since it was queued is dropped.
					ISubscriber msubscriber = m_Subscribers[message.SubscriberId] as ISubscriber;
					if (msubscriber != null)
						msubscriber.PerformMessage(message);
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
					break;
				}
				catch (Exception e)
				{
					ActivationLib.LogServer.Log.Write(e.ToString());
					// A failure in one message is logged, and the worker moves on to the next
					// message.
					continue;
				}
			}
		}

		#endregion


		#region Symbol COrientedMessage

		internal class COrientedMessage
		{
			public Guid SubscriberId;
			public Object Message;
			/// <summary>
			/// Per-subscriber sequence number starting at 1 in single-subscriber mode, and always 0
			/// in multi-subscriber mode.
			/// </summary>
			public uint Index;

			public COrientedMessage(Guid subscriber, Object message, uint index)
			{
				SubscriberId = subscriber;
				Message = message;
				Index = index;
			}
		}

		#endregion


		#region Symbol ISubscriber

		public interface ISubscriber
		{
			void UpdateInvoker(ActivationLib.Objects.MethodInvokerObject invoker);
			COrientedMessage BuildMessage(Object message);
			bool CheckPutDelayed(COrientedMessage message);
			void PerformMessage(COrientedMessage message);
		}

		#endregion


		#region Symbol CSubscriberSingle

		internal class CSubscriberSingle :
			ISubscriber
		{
			public Guid Id;
			ActivationLib.Objects.MethodInvokerObject m_Invoker;
			/// <summary>
			/// Last index handed out by BuildMessage.
			/// </summary>
			public volatile uint m_LastRegisteredMessageIndex = 0;
			/// <summary>
			/// Index of the last message invoked. A message is run only when its index is exactly
			/// one above this value.
			/// </summary>
			public volatile uint m_LastHandledMessageIndex = 0;
			ArrayList m_DelayedMessages = null;
			private volatile bool
				m_ThreadInside = false;
			private Object
				m_LockObjS = new Object();

			public CSubscriberSingle(Guid id, ActivationLib.Objects.MethodInvokerObject invoker)
			{
				Id = id;
				m_Invoker = invoker;
				m_LastRegisteredMessageIndex = 0;
				m_LastHandledMessageIndex = 0;
				m_DelayedMessages = new ArrayList();
			}

			public void UpdateInvoker(ActivationLib.Objects.MethodInvokerObject invoker)
			{
				m_Invoker = invoker;
			}

			public COrientedMessage BuildMessage(Object message)
			{
				return new COrientedMessage(Id, message, ++m_LastRegisteredMessageIndex);
			}

			public bool CheckPutDelayed(COrientedMessage message)
			{
				lock (m_LockObjS)
				{
					if (!m_ThreadInside)
						return false;
					PutInDelayed(message);
					return true;
				}
			}

			/// <summary>
			/// Example: handled is 3 and message 5 arrives, so it is parked. Then message 4
			/// arrives: it is invoked, and afterwards 5 is taken from the head of the delayed list
			/// and invoked too. The loop stops when the head is not the next index, leaving the
			/// rest for whichever call later runs that index.
			/// </summary>
			public void PerformMessage(COrientedMessage message)
			{
				lock (m_LockObjS)
				{
					if ((m_ThreadInside) || (m_LastHandledMessageIndex + 1 != message.Index))
					{
						PutInDelayed(message);
						return;
					}
					m_ThreadInside = true;
				}
				Invoke(message);
				COrientedMessage msg;
				while (true)
				{
					msg = null;
					lock (m_LockObjS)
					{
						if (m_DelayedMessages.Count == 0)
						{
							m_ThreadInside = false;
							return;
						}
						msg = m_DelayedMessages[0] as COrientedMessage;
						if (m_LastHandledMessageIndex + 1 == msg.Index)
						{
							m_DelayedMessages.RemoveAt(0);
						}
						else
						{
							m_ThreadInside = false;
							return;
						}
					}
					Invoke(msg);
				}
			}

			public object GetLockObject()
			{
				return m_LockObjS;
			}

			public ArrayList GetDelayedQueue()
			{
				return m_DelayedMessages;
			}

			#region Helper methods

			void Invoke(COrientedMessage message)
			{
				try
				{
					// Set before invoking, so a callback that throws still advances the sequence,
					// and the messages after it are not held back.
					m_LastHandledMessageIndex = message.Index;
					if (!Object.ReferenceEquals(message.Message, m_ClearedMessage))
						m_Invoker.Invoke(message.Message);
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
					return;
				}
				catch (Exception e)
				{
					ActivationLib.LogServer.Log.Write(e.ToString());
				}
			}

			/// <summary>
			/// Keeps the delayed list sorted by ascending index, so PerformMessage only needs to
			/// check the head. The first, head and tail checks handle the common cases; the rest
			/// uses a binary search. Example: with [4,7,9], inserting 8 gives a=0 and b=2. The
			/// probe i=1 finds 7, so a=1. The next probe gives i=1 again, equal to a, so 8 is
			/// inserted at b=2, giving [4,7,8,9].
			/// </summary>
			int PutInDelayed(COrientedMessage message)
			{
				//its called from within m_LockObjS, dont worry!
				int count = m_DelayedMessages.Count;
				if (count == 0)
				{
					m_DelayedMessages.Add(message);
					return 0;
				}
				COrientedMessage first = m_DelayedMessages[0] as COrientedMessage;
				if (message.Index < first.Index)
				{
					m_DelayedMessages.Insert(0, message);
					return 0;
				}
				else if (message.Index == first.Index)
				{
					m_DelayedMessages.Insert(1, message);
					return 1;
				}
				COrientedMessage last = m_DelayedMessages[count - 1] as COrientedMessage;
				if (message.Index >= last.Index)
				{
					m_DelayedMessages.Add(message);
					return count;
				}
				int a = 0, b = count - 1;
				while (true)
				{
					int i = (a + b) / 2;
					if (i == a)
					{
						m_DelayedMessages.Insert(b, message);
						return b;
					}
					COrientedMessage nic = m_DelayedMessages[i] as COrientedMessage;
					if (message.Index == nic.Index)
					{
						m_DelayedMessages.Insert(i, message);
						return i;
					}
					if (message.Index > nic.Index)
						a = i;
					else
						b = i;
				}
			}

			#endregion
		}

		#endregion


		#region Symbol CSubscriberMulti

		internal class CSubscriberMulti :
			ISubscriber
		{
			public Guid Id;
			ActivationLib.Objects.MethodInvokerObject m_Invoker;
			public CSubscriberMulti(Guid id, ActivationLib.Objects.MethodInvokerObject invoker)
			{
				Id = id;
				m_Invoker = invoker;
			}

			#region ISubscriber implementation

			public void UpdateInvoker(ActivationLib.Objects.MethodInvokerObject invoker)
			{
				m_Invoker = invoker;
			}

			/// <summary>
			/// Messages are not numbered, never parked, and may be invoked on several workers at
			/// once.
			/// </summary>
			public COrientedMessage BuildMessage(Object message)
			{
				return new COrientedMessage(Id, message, 0);
			}

			public bool CheckPutDelayed(COrientedMessage message)
			{
				return false;
			}

			public void PerformMessage(COrientedMessage message)
			{
				try
				{
					m_Invoker.Invoke(message.Message);
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
					return;
				}
				catch (Exception e)
				{
					ActivationLib.LogServer.Log.Write(e.ToString());
				}
			}

			#endregion

			void Invoke(COrientedMessage message)
			{
				try
				{
					m_Invoker.Invoke(message.Message);
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
					return;
				}
				catch (Exception e)
				{
					ActivationLib.LogServer.Log.Write(e.ToString());
				}
			}

		}

		#endregion
	}
}
