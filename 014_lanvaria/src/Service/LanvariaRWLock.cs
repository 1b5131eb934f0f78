/*
 * Implements a reader-writer lock that lets in many reader threads or one writer thread, with
 * per-thread re-entry depths kept in two synchronized hashtables and total hold counts in
 * m_CntReader and m_CntWriter, all changed under m_Lock. A thread that cannot enter at once joins
 * m_Queue, a first-in-first-out list of RWPortion groups: consecutive readers share the tail
 * group, each writer gets its own, and each group carries an event its waiters block on. When the
 * last holder releases, PopNext activates the head group, adding its thread count to the matching
 * counter before setting its event, and for a reader head also activates the reader groups behind
 * it up to the next writer. Most steps are wrapped in ThreadAbortException handlers that restore
 * counters, per-thread entries and queue membership when a thread is aborted partway.
 */
using System;
using System.Collections;
using System.Threading;

namespace lanvaria.Service
{
	/// <summary>
	/// Synchronization reader-writer lock
	/// work with ThreadAbortException 
	/// Good for use in services and other multithread objects
	/// </summary>
	public class LanvariaRWLock
	{
		#region private

		/// <summary>
		/// Monitor guarding the counters and m_Queue; the per-thread increments after a wait run
		/// outside it, relying on the hashtables' own synchronization.
		/// </summary>
		private object m_Lock = new object();
		/// <summary>
		/// Total reader holds across all threads, re-entries included; a woken group's whole
		/// threadCount is added at activation, before its threads run.
		/// </summary>
		private volatile int m_CntReader;
		private volatile int m_CntWriter;
		/// <summary>
		/// Incremented with Interlocked on every writer acquisition in the shown code, re-entries
		/// included.
		/// </summary>
		private int m_WriterSeqNum;
		/// <summary>
		/// Thread id to reader re-entry depth; a thread with no hold has no key at all, so Contains
		/// means "holds".
		/// </summary>
		private Hashtable m_Readers = Hashtable.Synchronized(new Hashtable());
		private Hashtable m_Writers = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Groups still waiting, plus activated groups whose threads have not yet left them; index
		/// 0 is the next to be let in.
		/// </summary>
		private ArrayList m_Queue = new ArrayList();

		/// <summary>
		/// Assigns the count and writes a log line tagged "RW" with the new value and the caller's
		/// tag.
		/// </summary>
		private void SetCntReader(int val,string tag)
		{
			m_CntReader = val;
			lanvaria.LogServer.ServiceLog.Write( "RW" , "reader set to " + val.ToString() + " (" + tag + ")" );
		}
		private void SetCntWriter(int val,string tag)
		{
			m_CntWriter = val;
			lanvaria.LogServer.ServiceLog.Write( "RW" , "writer set to " + val.ToString() + " (" + tag + ")" );
		}

		/// <summary>
		/// Absent counts as 0, so the first hold stores 1 and a thread at 2 goes to 3.
		/// </summary>
		private void IncrementReader(int threadid)
		{
			int value = 0;
			if ( m_Readers.Contains(threadid) )
				value = (int) m_Readers[threadid];
			m_Readers[threadid] = value + 1;
		}
		/// <summary>
		/// Precondition: the thread has an entry, or unboxing the missing value throws. Reaching
		/// zero removes the key so GetReaderLockHeld reports false.
		/// </summary>
		private void DecrementReader(int threadid)
		{
			int value = (int) m_Readers[threadid];
			--value;
			if ( value == 0 )
				m_Readers.Remove(threadid);
			else
				m_Readers[threadid] = value;
		}
		/// <summary>
		/// The third argument decides whether m_WriterSeqNum also moves; every shown caller passes
		/// true.
		/// </summary>
		private void IncrementWriter(int threadid,bool incrementcounter)
		{
			int value = 0;
			if ( m_Writers.Contains(threadid) )
				value = (int) m_Writers[threadid];
			m_Writers[threadid] = value + 1;
			if ( incrementcounter )
				Interlocked.Increment(ref m_WriterSeqNum);
		}
		private void DecrementWriter(int threadid)
		{
			int value = (int) m_Writers[threadid];
			--value;
			if ( value == 0 )
				m_Writers.Remove(threadid);
			else
				m_Writers[threadid] = value;
		}
		/// <summary>
		/// Called with m_Lock held once a counter reaches zero. For a queue [R, R, W, R] the first
		/// two reader groups are activated and W and the last R keep waiting; a writer head is
		/// activated alone. Groups stay in m_Queue until their threads leave them.
		/// </summary>
		private void PopNext()
		{
			if ( m_Queue.Count == 0 )
				return;
			RWPortion portion = (RWPortion) m_Queue[0];
			ActivatePortion(portion);
			if ( portion.isWriter )
				return;
			for ( int i = 1 ; i < m_Queue.Count ; i++ )
			{
				RWPortion eportion = (RWPortion) m_Queue[i];
				if ( eportion.isWriter )
					break;
				ActivatePortion(eportion);
			}
		}
		/// <summary>
		/// isActivated makes this idempotent, so PopNext, OnWaitAbort and DowngradeFromWriterLock
		/// may revisit a group. The counter is raised by the group's threadCount before Set, so
		/// woken threads are already counted as holders, and the event is a ManualResetEvent, so
		/// one Set releases every thread waiting on it.
		/// </summary>
		private void ActivatePortion(RWPortion portion)
		{
			if ( portion.isActivated )
				return;
			if ( portion.isWriter )
				m_CntWriter = m_CntWriter + portion.threadCount;
			else
				m_CntReader = m_CntReader + portion.threadCount;
			portion.isActivated = true;
			portion.waitHandle.Set();
		}
		/// <summary>
		/// Called under m_Lock. Joins the tail reader group if there is one, else appends a new
		/// reader group; after a writer it always appends, so a later reader waits behind that
		/// writer. On abort it undoes only its own step while its group is still the tail: a new
		/// group is removed, a joined group gets its previous threadCount back, and a new group is
		/// disposed.
		/// </summary>
		private RWPortion PushReaderToQueue()
		{
			RWPortion rp = null;
			bool newportion = false;
			int prevcount = 0;
			try
			{
				if ( m_Queue.Count == 0 )
				{
					newportion = true;
					rp = GetUnusedPortion(false);
					m_Queue.Add(rp);
				}
				else
				{
					// can find writer in other end...
					RWPortion rp_end = (RWPortion) m_Queue[m_Queue.Count-1];
					if ( rp_end.isWriter )
					{
						// have to push new reader
						// even if the lock in readable state
						newportion = true;
						rp = GetUnusedPortion(false);
						m_Queue.Add(rp);
					}
					else
					{
						prevcount = rp_end.threadCount;
						rp = rp_end;
						// threadCount is how many threads wait on this group's event and how much
						// ActivatePortion adds to m_CntReader.
						Interlocked.Increment(ref rp.threadCount);
					}
				}
			}
			catch(ThreadAbortException)
			{
				if ( rp != null )
				{
					if ( m_Queue.Count > 0 )
					{
						if ( m_Queue[m_Queue.Count-1].Equals(rp) )
						{
							if ( newportion )
								m_Queue.RemoveAt(m_Queue.Count-1);
							else
								Interlocked.Exchange(ref rp.threadCount,prevcount);
						}
					}
					if ( newportion )
						rp.Dispose();
				}
			}
			return rp;
		}
		/// <summary>
		/// Every writer gets a group of its own at the tail; on abort the group is taken off the
		/// tail if still there and disposed.
		/// </summary>
		private RWPortion PushWriterToQueue()
		{
			RWPortion rp = null;
			try
			{
				rp = GetUnusedPortion(true);
				m_Queue.Add(rp);
			}
			catch(ThreadAbortException)
			{
				if ( rp != null )
				{
					if ( m_Queue.Count > 0 )
					{
						// есть шанс, что мы были новыми...
						if ( m_Queue[m_Queue.Count-1].Equals(rp) )
						{
							// запись не успела
							m_Queue.RemoveAt(m_Queue.Count-1);
						}
					}
					rp.Dispose();
				}
			}
			return rp;
		}
		/// <summary>
		/// Handles a waiter leaving after timeout or abort; Monitor is re-entrant, so callers
		/// already holding m_Lock can call it. An activated group already counted this thread, so
		/// one hold is given back and the next group is popped at zero. An unactivated lone writer
		/// at the head, with readers holding and no writer active, is what keeps the reader groups
		/// behind it waiting, so those are activated before it goes.
		/// </summary>
		private void OnWaitAbort(RWPortion portion)
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(m_Lock, ref lockTaken);
				// Snapshot restored if an abort interrupts the adjustments below.
				int cntw = m_CntWriter;
				int cntr = m_CntReader;
				try
				{
					if ( portion.isActivated )
					{
						if ( portion.isWriter )
						{
							m_CntWriter--;
							if ( m_CntWriter == 0 )
							{
								// Removed before PopNext; left at the head, an activated writer
								// group would make PopNext return without waking anyone.
								m_Queue.Remove(portion);
								PopNext();
							}
						}
						else
						{
							m_CntReader--;
							if ( m_CntReader == 0 )
							{
								m_Queue.Remove(portion);
								PopNext();
							}
						}
					}
					else
					{
						// threadCount <= 1 means no other thread still waits in this group.
						if ( portion.isWriter && m_CntReader > 0 && m_CntWriter == 0 && m_Queue.IndexOf(portion) == 0 && portion.threadCount <= 1 )
						{
							// пузырек - очередь не пустая, writer не активен
							for ( int i = 1 ; i < m_Queue.Count ; i++ )
							{
								RWPortion eportion = (RWPortion) m_Queue[i];
								if ( eportion.isWriter )
									break;
								ActivatePortion(eportion);
							}
						}
					}
				}
				catch(ThreadAbortException)
				{
					m_CntWriter = cntw;
					m_CntReader = cntr;
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(m_Lock);
				}
			}
		}
		/// <summary>
		/// Builds a group holding just the caller, with an event from ResourceCounter.CreateEvent;
		/// callers add it to m_Queue themselves.
		/// </summary>
		private RWPortion GetUnusedPortion(bool forwrite)
		{
			ManualResetEvent mx = ResourceCounter.CreateEvent(false);
			RWPortion portion = new RWPortion();
			portion.isWriter = forwrite;
			portion.threadCount = 1;
			portion.waitHandle = mx;
			return portion;
		}
		#endregion
		/// <summary>
		/// ctor
		/// </summary>
		public LanvariaRWLock()
		{
		}
		/// <summary>
		/// dtor
		/// </summary>
		~LanvariaRWLock()
		{
		}

		#region Reader's members
		/// <summary>
		/// Try open reader's block with timeout
		/// </summary>
		/// <param name="timeout"></param>
		public void AcquireReaderLock(int timeout)
		{
			// Three phases: under m_Lock decide whether to enter at once or join a group; wait on
			// the group's event outside the lock; then re-take the lock to leave the group. A
			// timeout of -1 waits without limit; a timeout that expires throws
			// ApplicationException after the finally has left the group.
			RWPortion rp = null;
			int currid = Objects.Utils.GetCurrentThreadId();
			// A thread holding the writer lock gets one more write hold instead of a read hold.
			// ReleaseReaderLock undoes it through ReleaseWriterLock, as nothing is recorded in m_Readers.
			if ( GetWriterLockHeld(currid) )
			{
				AcquireWriterLock(timeout);
				return;
			}

			bool ready = false;
			// Depth before this call, restored into m_Readers by every abort path.
			int prevcount = GetReaderLockCountForThread(currid);
			int prevread = 0;
			int prevqcount = 0;
			try
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(m_Lock, ref lockTaken);
					prevread = m_CntReader;
					try
					{
						// A re-entering reader skips the queue even with writers waiting; a
						// waiting writer needs m_CntReader to reach zero, which needs this thread
						// to release.
						if ( GetReaderLockHeld(currid) )
						{
							m_CntReader++;
							IncrementReader(currid);
							return;
						}
						if ( m_CntWriter == 0 )
						{
							//  нет writer - можно идти снаружи
							int cs = m_Queue.Count;
							// Count 0: nobody waits. Count 1 with an active reader group: joining
							// those readers passes no waiter. Any other case, including one group
							// still waiting, goes to the queue.
							switch(cs)
							{
								case 0:
									m_CntReader++;
									IncrementReader(currid);
									return;
								case 1:
									// if reader then 
									RWPortion first = (RWPortion) m_Queue[0];
									if ( first.isActivated && !first.isWriter )
									{
										m_CntReader++;
										IncrementReader(currid);
										return;
									}
									break;
							}
						}
						// cant go inside - 
						rp = PushReaderToQueue();
					}
					catch(ThreadAbortException)
					{
						m_CntReader = prevread;
						if ( prevcount == 0 )
							m_Readers.Remove(currid);
						else
							m_Readers[currid] = prevcount;
						if ( rp != null )
						{
							int thc = Interlocked.Decrement(ref rp.threadCount);
							if ( thc == 0 )
							{
								m_Queue.Remove(rp);
								rp.Dispose();
							}
							rp = null;
						}
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(m_Lock);
					}
				}
				try
				{
					// cant go - switching to event
					if ( timeout == -1 )
					{
						// ActivatePortion already counted this thread in m_CntReader, so only the
						// per-thread depth is added here.
						rp.waitHandle.WaitOne();
						IncrementReader(currid);
					}
					else
					{
						if ( rp.waitHandle.WaitOne(timeout,false) )
							IncrementReader(currid);
						else
						{
							// timeout...
							ready = true;
							throw new ApplicationException("Возврат произошел из-за превышения времени ожидания");
						}
					}
				}
				catch(ThreadAbortException)
				{
					ready = true;
					if ( prevcount == 0 )
						m_Readers.Remove(currid);
					else
						m_Readers[currid] = prevcount;
				}
				finally
				{
					// Runs on success as well: the thread leaves its group, and the last one to
					// leave removes the group from m_Queue and disposes it, letting later readers
					// enter directly once the queue is empty.
					bool lockTaken1 = false;
					try
					{
						Monitor.Enter(m_Lock, ref lockTaken1);
						// Snapshot so the abort path can restore threadCount before decrementing
						// it exactly once.
						prevqcount = rp.threadCount;
						try
						{
							if ( ready )
								OnWaitAbort(rp);

							int thc = Interlocked.Decrement(ref rp.threadCount);
							if ( thc == 0 )
							{
								m_Queue.Remove(rp);
								rp.Dispose();
							}
							rp = null;
						}
						catch(ThreadAbortException)
						{
							// check exception - endless loop danger
							if ( rp != null )
							{
								OnWaitAbort(rp);
								if ( prevcount == 0 )
									m_Readers.Remove(currid);
								else
									m_Readers[currid] = prevcount;

								Interlocked.Exchange(ref rp.threadCount,prevqcount);
								int thc = Interlocked.Decrement(ref rp.threadCount);
								if ( thc == 0 )
								{
									m_Queue.Remove(rp);
									rp.Dispose();
								}
								rp = null;
							}
						}
					}
					finally
					{
						if (lockTaken1)
						{
							Monitor.Exit(m_Lock);
						}
					}
				}
			}
			catch(ThreadAbortException)
			{
				// Reached when an abort escapes the phases above while this thread still sits in a
				// group; it gives the hold back and leaves the group the same way.
				if ( rp != null )
				{
					bool lockTaken2 = false;
					try
					{
						Monitor.Enter(m_Lock, ref lockTaken2);
						OnWaitAbort(rp);
						if ( prevcount == 0 )
							m_Readers.Remove(currid);
						else
							m_Readers[currid] = prevcount;

						int thc = Interlocked.Decrement(ref rp.threadCount);
						if ( thc == 0 )
						{
							m_Queue.Remove(rp);
							rp.Dispose();
						}
						rp = null;
					}
					finally
					{
						if (lockTaken2)
						{
							Monitor.Exit(m_Lock);
						}
					}
				}
			}
		}
		/// <summary>
		/// Release reader's block and pop waiters if they have
		/// </summary>
		public void ReleaseReaderLock()
		{
			// A thread with no reader entry but a writer hold took a nested writer hold in
			// AcquireReaderLock, so that hold is released instead.
			int currid = Objects.Utils.GetCurrentThreadId();
			if ( !GetReaderLockHeld(currid) )
			{
				// A reader request under a held writer lock took a nested writer entry.
				if ( GetWriterLockHeld(currid) )
				{
					ReleaseWriterLock();
					return;
				}
				throw(new ApplicationException("Thread does not have reader lock"));
			}

			// Depth before release; if an abort lands between the global and per-thread steps, the
			// outer catch resets the depth to this value and decrements once, so the thread always
			// ends exactly one level lower.
			int preverx = GetReaderLockCountForThread(currid);
			bool ready = false;
			try
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(m_Lock, ref lockTaken);
					int prev = m_CntReader;
					try
					{
						m_CntReader--;
						// The last reader out hands the lock to the head group of m_Queue.
						if ( m_CntReader == 0 )
							PopNext();
						ready = true;
					}
					catch(ThreadAbortException)
					{
						if ( !ready )
						{
							// т.к. блокировка не освободилась
							//  - вывод из Pop в основном теле
							// откатываем назад номер
							m_CntReader = prev;
							m_CntReader--;
							if ( m_CntReader == 0 )
								PopNext();
							ready = true;
						}
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(m_Lock);
					}
				}

				DecrementReader(currid);
			}
			catch(ThreadAbortException)
			{
				if ( !ready )
				{
					// т.к. блокировка не освободилась
					//  - вывод из PopNext в основном теле
					// откатываем назад номер
					bool lockTaken1 = false;
					try
					{
						Monitor.Enter(m_Lock, ref lockTaken1);
						// The global count was not yet lowered, so it is lowered here, under the
						// lock again.
						m_CntReader--;
						if ( m_CntReader == 0 )
							PopNext();
					}
					finally
					{
						if (lockTaken1)
						{
							Monitor.Exit(m_Lock);
						}
					}
				}

				m_Readers[currid] = preverx;
				DecrementReader(currid);
			}
		}
		/// <summary>
		/// True if current thread has readable block
		/// </summary>
		public bool IsReaderLockHeld
		{
			get
			{
				int currid = Objects.Utils.GetCurrentThreadId();
				return m_Readers.Contains(currid);
			}
		}
		/// <summary>
		/// True if specified thread has readable block
		/// </summary>
		/// <param name="threadid">thread id</param>
		/// <returns>Return false if specified thread has no readable blocks</returns>
		public bool GetReaderLockHeld(int threadid)
		{
			return m_Readers.Contains(threadid);
		}
		/// <summary>
		/// Return readable block count for specified thread (0 if no blocks)
		/// </summary>
		/// <param name="threadid">thread id</param>
		/// <returns>Return 0 if specified thread has no readable blocks</returns>
		public int GetReaderLockCountForThread(int threadid)
		{
			int result = 0;
			if ( m_Readers.Contains(threadid) )
				result = (int) m_Readers[threadid];
			return result;
		}

		#endregion
		#region Writer's members
		/// <summary>
		/// Try open writer's block with timeout
		/// </summary>
		/// <param name="timeout"></param>
		public void AcquireWriterLock(int timeout)
		{
			RWPortion rp = null;
			// Same three phases as AcquireReaderLock, with writer counters and a single-thread
			// group.
			int currid = Objects.Utils.GetCurrentThreadId();
			bool ready = false;
			int prevcount = GetWriterLockCountForThread(currid);
			int prevread = 0;
			int prevqcount = 0;

			try
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(m_Lock, ref lockTaken);
					// Snapshot of m_CntWriter, restored if an abort interrupts the decision.
					prevread = m_CntWriter;
					try
					{
						// Re-entry by the current writer always succeeds at once and still
						// advances m_WriterSeqNum.
						if ( GetWriterLockHeld(currid) )
						{
							m_CntWriter++;
							IncrementWriter(currid,true);
							return;
						}
						// Direct entry needs both counts at zero; m_Queue itself is not looked at
						// here.
						if ( m_CntReader == 0 && m_CntWriter == 0 )
						{
							//  no reader / no writer - wonderfull!
							m_CntWriter++;
							IncrementWriter(currid,true);
							return;
						}
						// can't go inside
						rp = PushWriterToQueue();
					}
					catch(ThreadAbortException)
					{
						m_CntWriter = prevread;
						if ( prevcount == 0 )
							m_Writers.Remove(currid);
						else
							m_Writers[currid] = prevcount;
						if ( rp != null )
						{
							int thc = Interlocked.Decrement(ref rp.threadCount);
							if ( thc == 0 )
							{
								m_Queue.Remove(rp);
								rp.Dispose();
							}
							rp = null;
						}
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(m_Lock);
					}
				}
				try
				{
					// не прошли - ждем
					if ( timeout == -1 )
					{
						// ActivatePortion already added this thread to m_CntWriter, so only the
						// per-thread depth is recorded.
						rp.waitHandle.WaitOne();
						IncrementWriter(currid,true);
					}
					else
					{
						if ( rp.waitHandle.WaitOne(timeout,false) )
							IncrementWriter(currid,true);
						else
						{
							// таймаут...
							ready = true;
							throw new ApplicationException("Возврат произошел из-за превышения времени ожидания");
						}
					}
				}
				catch(ThreadAbortException)
				{
					ready = true;
					if ( prevcount == 0 )
						m_Writers.Remove(currid);
					else
						m_Writers[currid] = prevcount;
				}
				finally
				{
					bool lockTaken1 = false;
					try
					{
						Monitor.Enter(m_Lock, ref lockTaken1);
						prevqcount = rp.threadCount;
						try
						{
							// отработаем пузырек, если зашли сюда криво
							if ( ready )
								OnWaitAbort(rp);

							int thc = Interlocked.Decrement(ref rp.threadCount);
							if ( thc == 0 )
							{
								m_Queue.Remove(rp);
								rp.Dispose();
							}
							rp = null;
						}
						catch(ThreadAbortException)
						{
							// check exception - endless loop danger
							if ( rp != null )
							{
								OnWaitAbort(rp);
								if ( prevcount == 0 )
									m_Writers.Remove(currid);
								else
									m_Writers[currid] = prevcount;

								Interlocked.Exchange(ref rp.threadCount,prevqcount);
								int thc = Interlocked.Decrement(ref rp.threadCount);
								if ( thc == 0 )
								{
									m_Queue.Remove(rp);
									rp.Dispose();
								}
								rp = null;
							}
						}
					}
					finally
					{
						if (lockTaken1)
						{
							Monitor.Exit(m_Lock);
						}
					}
				}
			}
			catch(ThreadAbortException)
			{
				if ( rp != null )
				{
					bool lockTaken2 = false;
					try
					{
						Monitor.Enter(m_Lock, ref lockTaken2);
						OnWaitAbort(rp);
						if ( prevcount == 0 )
							m_Writers.Remove(currid);
						else
							m_Writers[currid] = prevcount;

						int thc = Interlocked.Decrement(ref rp.threadCount);
						if ( thc == 0 )
						{
							m_Queue.Remove(rp);
							rp.Dispose();
						}
						rp = null;
					}
					finally
					{
						if (lockTaken2)
						{
							Monitor.Exit(m_Lock);
						}
					}
				}
			}
		}
		/// <summary>
		/// Release writer's block and pop waiters if they have
		/// </summary>
		public void ReleaseWriterLock()
		{
			// Throws ApplicationException when the calling thread holds no writer lock.
			int currid = Objects.Utils.GetCurrentThreadId();
			if ( !GetWriterLockHeld(currid) )
				throw(new ApplicationException("Thread does not have writer lock"));

			int preverx = GetWriterLockCountForThread(currid);
			bool ready = false;

			try
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(m_Lock, ref lockTaken);
					int prev = m_CntWriter;
					try
					{
						m_CntWriter--;
						// Reaching zero lets the head group in: one writer, or the leading run of
						// reader groups.
						if ( m_CntWriter == 0 )
							PopNext();
						ready = true;
					}
					catch(ThreadAbortException)
					{
						// т.к. блокировка не освободилась
						if ( !ready )
						{
							// откатываем назад номер
							m_CntWriter = prev;
							m_CntWriter--;
							if ( m_CntWriter == 0 )
								PopNext();
							ready = true;
						}
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(m_Lock);
					}
				}

				DecrementWriter(currid);
			}
			catch(ThreadAbortException)
			{
				if ( !ready )
				{
					bool lockTaken1 = false;
					try
					{
						Monitor.Enter(m_Lock, ref lockTaken1);
						m_CntWriter--;
						if ( m_CntWriter == 0 )
							PopNext();
					}
					finally
					{
						if (lockTaken1)
						{
							Monitor.Exit(m_Lock);
						}
					}
				}

				// Resets the depth to its value before this call and then decrements, so an abort
				// after DecrementWriter cannot drop two levels.
				m_Writers[currid] = preverx;
				DecrementWriter(currid);
			}
		}
		/// <summary>
		/// True if current thread has writable block
		/// </summary>
		public bool IsWriterLockHeld
		{
			get
			{
				int currid = Objects.Utils.GetCurrentThreadId();
				return m_Writers.Contains(currid);
			}
		}
		/// <summary>
		/// True if specified thread has writable block
		/// </summary>
		/// <param name="threadid">thread id</param>
		/// <returns>Return false if specified thread has no writable blocks</returns>
		public bool GetWriterLockHeld(int threadid)
		{
			return m_Writers.Contains(threadid);
		}
		/// <summary>
		/// Return writable block count for specified thread (0 if no blocks)
		/// </summary>
		/// <param name="threadid">thread id</param>
		/// <returns>Return 0 if specified thread has no writable blocks</returns>
		public int GetWriterLockCountForThread(int threadid)
		{
			int result = 0;
			if ( m_Writers.Contains(threadid) )
				result = (int) m_Writers[threadid];
			return result;
		}
		#endregion

		/// <summary>
		/// Each release drops one level, so the loops run until no writer hold and then no reader
		/// hold is left for the calling thread.
		/// </summary>
		public void ReleaseLock()
		{
			while ( IsWriterLockHeld)
				ReleaseWriterLock();
			while ( IsReaderLockHeld)
				ReleaseReaderLock();
		}
		/// <summary>
		/// Upgrade readable lock to writable without working with input queue
		/// </summary>
		/// <param name="timeout">Timeout for incoming writer</param>
		/// <returns>Return cookie if need for downgrade back</returns>
		public object UpgradeToWriterLock(int timeout)
		{
			// Releases every reader hold, then acquires a writer through the normal path and its
			// queue, so another writer may get in between; the cookie keeps the reader depth for
			// DowngradeFromWriterLock.
			int currid = Objects.Utils.GetCurrentThreadId();
			int prevc = GetReaderLockCountForThread(currid);
			RWUpgradeCookie cookie = new RWUpgradeCookie();
			cookie.rlockcount = prevc;
			while ( GetReaderLockHeld(currid) )
				ReleaseReaderLock();
			AcquireWriterLock(timeout);
			return cookie;
		}
		/// <summary>
		/// Downgrade from writable lock to readable using cookie
		/// </summary>
		/// <param name="lc">cookie taken by UpgradeToWriterLock</param>
		public void DowngradeFromWriterLock(ref object lc)
		{
			// A null cookie, or one recording no reader holds, just releases all writer holds.
			int currid = Objects.Utils.GetCurrentThreadId();
			RWUpgradeCookie rc = lc as RWUpgradeCookie;
			if ( rc == null || rc.rlockcount == 0)
			{
				while ( GetWriterLockHeld(currid) )
					ReleaseWriterLock();
				return;
			}

			bool lockTaken = false;
			try
			{
				Monitor.Enter(m_Lock, ref lockTaken);
				// Counts are set outright: with a cookie of 2, m_CntReader becomes 2, m_CntWriter
				// 0, and this thread's reader depth 2, whatever its writer depth was.
				m_CntReader = rc.rlockcount;
				m_CntWriter = 0;
				m_Writers.Remove(currid);
				m_Readers[currid] = rc.rlockcount;
				// Starts at index 0, so the head and every reader group up to the first writer may
				// enter alongside the downgraded thread.
				for ( int i = 0 ; i < m_Queue.Count ; i++ )
				{
					RWPortion p = (RWPortion) m_Queue[i];
					if ( p.isWriter )
						break;
					ActivatePortion(p);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(m_Lock);
				}
			}
		}

		/// <summary>
		/// Read without m_Lock; two different readings mean a writer acquired the lock in between.
		/// </summary>
		public int WriterSeqNum
		{
			get
			{
				return m_WriterSeqNum;
			}
		}
		/// <summary>
		/// Diagnostic getters read the counts without taking m_Lock.
		/// </summary>
		public int GetCurrentR()
		{
			return m_CntReader;
		}
		public int GetCurrentW()
		{
			return m_CntWriter;
		}
		public int GetCurrentQ()
		{
			return m_Queue.Count;
		}
		public int GetCurrentTR()
		{
			return m_Readers.Count;
		}
		public int GetCurrentTW()
		{
			return m_Writers.Count;
		}
		/// <summary>
		/// The array has 100 spare slots for entries added between reading Count and CopyTo; unused
		/// slots have a null Key, which ends the scan. Any exception is swallowed and the list
		/// built so far is returned.
		/// </summary>
		public ArrayList GetTRHandles()
		{
			ArrayList result = new ArrayList();
			try
			{
				DictionaryEntry[] nl = new DictionaryEntry[m_Readers.Count+100];
				m_Readers.CopyTo(nl,0);
				result.Clear();
				for ( int i = 0 ; i < nl.Length; i++ )
				{
					if ( nl[i].Key == null )
						break;
					int threadid = (int) nl[i].Key;
					result.Add(threadid);
				}
			}
			catch
			{
			}
			return result;
		}
		/// <summary>
		/// Same as GetTRHandles, but over the writer map.
		/// </summary>
		public ArrayList GetTWHandles()
		{
			ArrayList result = new ArrayList();
			try
			{
				DictionaryEntry[] wl = new DictionaryEntry[m_Writers.Count+100];
				m_Writers.CopyTo(wl,0);
				result.Clear();
				for ( int i = 0 ; i < wl.Length; i++ )
				{
					if ( wl[i].Key == null )
						break;
					int threadid = (int) wl[i].Key;
					result.Add(threadid);
				}
			}
			catch
			{
			}
			return result;
		}
	}
}
