/*
 * A reentrant reader-writer lock that keys ownership by the current thread id and parks threads
 * that cannot enter in a FIFO queue of portions. Each portion is a group of waiting threads that
 * share one event. A thread that enters at once bumps the shared reader or writer counter itself.
 * A queued thread is counted when a release activates its portion, and it then only records itself
 * in the per-thread table. The last thread to leave an activated portion removes it from the queue
 * and disposes it. Most steps snapshot counters and per-thread counts so that a
 * ThreadAbortException at any point can roll them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using lanvaria.Objects;
using lanvaria.LogServer;


namespace lanvaria.Service {
    public class LanvariaRWLock {
		private object m_Lock = new object();
		//--- основные параметры
		private volatile int m_CntReader = 0;
		/// <summary>
		/// Writer entries granted, including reentrant ones by the owning thread and the threads of
		/// an activated writer portion.
		/// </summary>
		private volatile int m_CntWriter = 0;
		/// <summary>
		/// Grows by one on every writer acquisition, reentrant or queued, and is exposed as
		/// WriterSeqNum.
		/// </summary>
		private int m_WriterSeqNum = 0;
		/// <summary>
		/// Thread id mapped to that thread's reentrant reader count; a thread is absent once its
		/// count reaches zero.
		/// </summary>
		private Hashtable m_Readers = Hashtable.Synchronized(new Hashtable());
		private Hashtable m_Writers = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Waiting portions in arrival order; activated portions stay at the front until their last
		/// thread leaves.
		/// </summary>
		private ArrayList m_Queue = new ArrayList();
	
		public LanvariaRWLock() {
		}
		~LanvariaRWLock() {
		}
		
		/// <summary>
		/// Assigns the counter and writes the new value with the caller's tag to the service log
		/// under "RW".
		/// </summary>
		private void SetCntReader(int val, string tag) {
			m_CntReader = val;
			LogServer.ServiceLog.Write("RW", "reader set to "+val.ToString()+" ("+tag+")");
		}
		private void SetCntWriter(int val, string tag) {
			m_CntWriter = val;
			LogServer.ServiceLog.Write("RW", "writer set to "+val.ToString()+" ("+tag+")");
		}
	
		//--- ожидание монопольного доступа для чтения (m_CntReader++)
		public void AcquireReaderLock(int timeout) {
			RWPortion portion = null;
			int threadid = Utils.GetCurrentThreadId();
			// A thread that already writes gets a nested writer entry instead of a reader one.
			// ReleaseReaderLock checks for this and routes the release to ReleaseWriterLock.
			if (GetWriterLockHeld(threadid)) {
				AcquireWriterLock(timeout);
				return;
			}
			
			bool bIsAbort = false;
			// The thread's reader count before this call, kept so that the abort handlers can put
			// m_Readers back exactly.
			int cntreaderContainer = GetReaderLockCountForThread(threadid);
			
			try {
				lock (m_Lock) {
					int oldm_CntReader = m_CntReader;
					try {
						// Reentry never queues, even when writers are waiting, because this thread
						// already holds readers out.
						if (GetReaderLockHeld(threadid)) {
							m_CntReader = m_CntReader + 1;
							IncrementReader(threadid);
							return; //уже есть блок для текущего потока, разрешаем вход
						}
						// Direct entry needs no writer and a queue that is either empty or holds
						// only one activated reader portion. In the second case the portion's
						// threads are still leaving and readers are already running, so a new
						// reader adds nothing to block.
						if (m_CntWriter == 0) {
							switch (m_Queue.Count) {
							case 0:
								m_CntReader = m_CntReader + 1;
								IncrementReader(threadid);
								return; //нет writers и нет очереди, разрешаем вход
							case 1:
							{
								RWPortion onlyPortion = m_Queue[0] as RWPortion;
								if (onlyPortion.isActivated && !onlyPortion.isWriter) {
									m_CntReader = m_CntReader + 1;
									IncrementReader(threadid);
									return; //нет writers и есть одна активированная очередь на чтение, разрешаем вход
								}
								break;
							}
							// With two or more portions queued, the reader queues even if the head
							// is an activated reader group, so it cannot pass a writer waiting
							// behind it.
							default: break;
							}
						}
						// The reader joins the tail reader portion or opens a new one. Its count
						// is added to m_CntReader only when PopNext or another path activates that
						// portion.
						portion = PushReaderToQueue();
					} 
					catch (ThreadAbortException aex) {
						m_CntReader = oldm_CntReader;
						if (cntreaderContainer == 0) {
							m_Readers.Remove(threadid);
						} else {
							m_Readers[threadid] = cntreaderContainer;
						}
						if (portion != null) {
							int remaining = Interlocked.Decrement(ref portion.threadCount);
							if (remaining == 0) {
								m_Queue.Remove(portion);
								portion.Dispose();
							}
							portion = null;
						}
					}
				}			
				// After the event fires, ActivatePortion has already counted this thread in
				// m_CntReader, so only the per-thread table is updated here.
				try {
					if (timeout == -1) {
						portion.waitHandle.WaitOne();
						IncrementReader(threadid);
					} else {
						if (portion.waitHandle.WaitOne(timeout,false)) {
							IncrementReader(threadid);
						} else {
							// The flag makes the finally block call OnWaitAbort. The
							// ApplicationException then propagates to the caller once cleanup has
							// run.
							bIsAbort = true;
							throw new ApplicationException("Возврат произошел из-за превышения времени ожидания");
						}
					}
				}
				catch(ThreadAbortException tex) {
					bIsAbort = true;
					if (cntreaderContainer == 0) {
						m_Readers.Remove(threadid);
					} else {
						m_Readers[threadid] = cntreaderContainer;
					}
				}
				finally {
					// Runs on success, timeout and abort alike. The thread leaves its portion, and
					// the last thread out removes the portion from the queue and disposes its
					// event.
					lock(m_Lock) {
						int oldCountOnWaitHandle = portion.threadCount;
						try {
							if (bIsAbort) {
								//OnWaitAbort должен вернуть m_CntWriter в состояние перед срабатыванием writer
								//, m_CntReader в состояние перед wait, в предыдущих блоках m_Queue содержит writer и m_CntWriter = 0 (иначе бы мы не стояли в очереди)
								OnWaitAbort(portion);
							}
							int remaining = Interlocked.Decrement(ref portion.threadCount);
							if (remaining == 0) {
								m_Queue.Remove(portion);
								portion.Dispose();
							}
							portion = null;
						}
						catch (ThreadAbortException ex) {
							if (portion != null) {
								OnWaitAbort(portion);
								if (cntreaderContainer == 0) {
									m_Readers.Remove(threadid);
								} else {
									m_Readers[threadid] = cntreaderContainer;
								}
								// An abort inside the cleanup may have left threadCount changed
								// partway, so it is reset to the value read on entry before it is
								// decremented once.
								Interlocked.Exchange(ref portion.threadCount, oldCountOnWaitHandle);
								int remaining = Interlocked.Decrement(ref portion.threadCount);
								if (remaining == 0) {
									m_Queue.Remove(portion);
									portion.Dispose();
								}
								portion = null;
							}
						}
					}
				}
			}
			catch (ThreadAbortException taex) {
				if (portion != null) {
					lock(m_Lock) {
						OnWaitAbort(portion);
						if (cntreaderContainer == 0) {
							m_Readers.Remove(threadid);
						} else {
							m_Readers[threadid] = cntreaderContainer;
						}
						int remaining = Interlocked.Decrement(ref portion.threadCount);
						if (remaining == 0) {
							m_Queue.Remove(portion);
							portion.Dispose();
						}
						portion = null;
					}	
				}
			}
		}
		//--- освобождение монопольного захвата для чтения
		public void ReleaseReaderLock() {
			int threadid = Utils.GetCurrentThreadId();
			// Releasing without any reader entry is an error, unless the matching acquire was
			// turned into a writer entry because the thread was already writing.
			if (!GetReaderLockHeld(threadid)) {
				// A reader request under a held writer lock took a nested writer entry.
				if (GetWriterLockHeld(threadid)) {
					ReleaseWriterLock();
					return;
				}
				throw new ApplicationException("Thread does not have reader lock"); //нечего освобождать
			}
			int cntreaderContainer = GetReaderLockCountForThread(threadid);
			
			bool bIsLockCntRelease = false;
			
			try {
				lock(m_Lock) {
					int oldm_CntReader = m_CntReader;
					try {
						// The last reader out wakes the next group in the queue. Example: with
						// m_CntReader at 1 and a writer portion queued, the count drops to 0 and
						// PopNext activates that writer.
						m_CntReader = m_CntReader - 1;
						if(m_CntReader == 0) {
							PopNext();
						}
						bIsLockCntRelease = true;
					}
					catch(ThreadAbortException) {
						if(!bIsLockCntRelease) {
							m_CntReader = oldm_CntReader;
							m_CntReader = m_CntReader - 1;
							if(m_CntReader == 0) {
								PopNext();
							}
							bIsLockCntRelease = true;
						}
					}
				}
				// The per-thread count is changed outside m_Lock; m_Readers is a synchronized
				// Hashtable.
				DecrementReader(Utils.GetCurrentThreadId());
			}
			catch(ThreadAbortException) {
				if(!bIsLockCntRelease) {
					lock(m_Lock) {
						m_CntReader = m_CntReader - 1;
						if(m_CntReader == 0) {
							PopNext();
						}
					}
				}
				// Restores the count taken before the release so that the following
				// DecrementReader removes exactly one entry.
				m_Readers[threadid] = cntreaderContainer;
				DecrementReader(Utils.GetCurrentThreadId());
			}
		}
		public bool IsReaderLockHeld {
			get {
				int threadid = Utils.GetCurrentThreadId();
				return m_Readers.Contains(threadid);
			}
		}
		public bool GetReaderLockHeld(int threadid) {
			return m_Readers.Contains(threadid);
		}
		/// <summary>
		/// Returns 0 for a thread with no reader entry.
		/// </summary>
		public int GetReaderLockCountForThread(int threadid) {
			int retVal = 0;
			if (m_Readers.Contains(threadid)) {
				retVal = (int)m_Readers[threadid];
			}
			return retVal;
		}
		//--- ожидание монопольного доступа для записи (m_CntWriter++)
		public void AcquireWriterLock(int timeout) {
			RWPortion portion = null;
			int threadid = Utils.GetCurrentThreadId();
		
			bool bIsAbort = false;
			int cntwriterContainer = GetWriterLockCountForThread(threadid);
			try {
				lock (m_Lock) {
					int oldm_CntWriter = m_CntWriter;
					try {
						// A thread that holds only a reader lock does not take this shortcut. It
						// queues behind its own read entry and can only be let in through
						// UpgradeToWriterLock, which releases the read entries first.
						if (GetWriterLockHeld(threadid)) {
							m_CntWriter = m_CntWriter + 1;
							IncrementWriter(threadid, true);
							return; //уже есть блок для текущего потока, разрешаем вход
						}
						// Enters directly only when nobody holds the lock. Otherwise each writer
						// gets a portion of its own, so at most one waiting writer wakes per
						// activation.
						if (m_CntReader == 0 && m_CntWriter == 0) {
							m_CntWriter = m_CntWriter + 1;
							IncrementWriter(threadid, true);
							return; //нет блокировок, разрешаем вход без write reordering
						}
						portion = PushWriterToQueue();
					}
					catch (ThreadAbortException) {
						m_CntWriter = oldm_CntWriter;
						if (cntwriterContainer == 0) {
							m_Writers.Remove(threadid);
						} else {
							m_Writers[threadid] = cntwriterContainer;
						}
						if (portion != null) {
							int remaining = Interlocked.Decrement(ref portion.threadCount);
							if (remaining == 0) {
								m_Queue.Remove(portion);
								portion.Dispose();
							}
							portion = null;
						}
					}
				}			
				try {
					if (timeout == -1) {
						portion.waitHandle.WaitOne();
						// The true argument also advances m_WriterSeqNum.
						IncrementWriter(threadid, true);
					} else {
						if (portion.waitHandle.WaitOne(timeout,false)) {
							IncrementWriter(threadid, true);
						} else {
							bIsAbort = true;
							throw new ApplicationException("Возврат произошел из-за превышения времени ожидания");
						}
					}
				}
				catch(ThreadAbortException) {
					bIsAbort = true;
					if (cntwriterContainer == 0) {
						m_Writers.Remove(threadid);
					} else {
						m_Writers[threadid] = cntwriterContainer;
					}
				}
				finally {
					lock(m_Lock) {
						int oldCountOnWaitHandle = portion.threadCount;
						try {
							if (bIsAbort) {
								OnWaitAbort(portion);
							}
							int remaining = Interlocked.Decrement(ref portion.threadCount);
							if (remaining == 0) {
								m_Queue.Remove(portion);
								portion.Dispose();
							}
							portion = null;
						}
						catch (ThreadAbortException ex) {
							if (portion != null) {
								OnWaitAbort(portion);
								if (cntwriterContainer == 0) {
									m_Writers.Remove(threadid);
								} else {
									m_Writers[threadid] = cntwriterContainer;
								}
								Interlocked.Exchange(ref portion.threadCount, oldCountOnWaitHandle);
								int remaining = Interlocked.Decrement(ref portion.threadCount);
								if (remaining == 0) {
									m_Queue.Remove(portion);
									portion.Dispose();
								}
								portion = null;
							}
						}
					}
				}
			}
			catch (ThreadAbortException) {
				if (portion != null) {
					lock(m_Lock) {
						OnWaitAbort(portion);
						if (cntwriterContainer == 0) {
							m_Writers.Remove(threadid);
						} else {
							m_Writers[threadid] = cntwriterContainer;
						}
						int remaining = Interlocked.Decrement(ref portion.threadCount);
						if (remaining == 0) {
							m_Queue.Remove(portion);
							portion.Dispose();
						}
						portion = null;
					}	
				}
			}
		}
		//--- освобождение монопольного захвата для записи
		public void ReleaseWriterLock() {
			int threadid = Utils.GetCurrentThreadId();
			if (!GetWriterLockHeld(threadid)) {
				throw new ApplicationException("Thread does not have writer lock");
			}
			int cntwriterContainer = GetWriterLockCountForThread(threadid);
			
			bool bIsLockCntRelease = false;
			
			try {
				lock(m_Lock) {
					int oldm_CntWriter = m_CntWriter;
					try {
						// When the writer count reaches zero, PopNext wakes either the next writer
						// or a run of consecutive reader portions.
						m_CntWriter = m_CntWriter - 1;
						if(m_CntWriter == 0) {
							PopNext();
						}
						bIsLockCntRelease = true;
					}
					catch(ThreadAbortException) {
						if(!bIsLockCntRelease) {
							m_CntWriter = oldm_CntWriter;
							m_CntWriter = m_CntWriter - 1;
							if(m_CntWriter == 0) {
								PopNext();
							}
							bIsLockCntRelease = true;
						}
					}
				}
				DecrementWriter(threadid);
			}
			catch(ThreadAbortException) {
				if(!bIsLockCntRelease) {
					lock(m_Lock) {
						m_CntWriter = m_CntWriter - 1;
						if(m_CntWriter == 0) {
							PopNext();
						}
					}
				}
				m_Writers[threadid] = cntwriterContainer;
				DecrementWriter(threadid);
			}
		}
		public bool IsWriterLockHeld {
			get {
				int threadid = Utils.GetCurrentThreadId();
				return m_Writers.Contains(threadid);
			}
		}
		public bool GetWriterLockHeld(int threadid) {
			return m_Writers.Contains(threadid);
		}
		public int GetWriterLockCountForThread(int threadid) {
			int retVal = 0;
			if (m_Writers.Contains(threadid)) {
				retVal = (int)m_Writers[threadid];
			}
			return retVal;
		}
		/// <summary>
		/// Drops every writer entry of the current thread first and then every reader entry. A
		/// reader entry that was turned into a writer entry is released in the writer loop.
		/// </summary>
		public void ReleaseLock() {
			while(IsWriterLockHeld) ReleaseWriterLock();
			while(IsReaderLockHeld) ReleaseReaderLock();
		}
		/// <summary>
		/// Releases every reader entry of this thread before the writer request, so it does not
		/// queue behind its own read entry. The cookie records the full count so
		/// DowngradeFromWriterLock can restore it.
		/// </summary>
		public object UpgradeToWriterLock(int timeout) {
			int threadid = Utils.GetCurrentThreadId();
			int rlockcount = GetReaderLockCountForThread(threadid);
			RWUpgradeCookie cookie = new RWUpgradeCookie();
			cookie.rlockcount = rlockcount;
			// The reader entries are released one by one, so the last release can let queued
			// threads in before this thread's writer request is even queued.
			for(int i = 0; i<rlockcount; i++) ReleaseReaderLock();
			AcquireWriterLock(timeout);
			return cookie;
		}
		/// <summary>
		/// A missing cookie or a zero count simply releases every writer entry. Otherwise the
		/// thread's writer entries are swapped for its earlier reader entries in one step under
		/// m_Lock.
		/// </summary>
		public void DowngradeFromWriterLock(ref object lc) {
			int threadid = Utils.GetCurrentThreadId();
			RWUpgradeCookie cookie = lc as RWUpgradeCookie;
			if ((cookie == null)||(cookie.rlockcount==0)) {
				//простое незеркалированное снятие
				while(GetWriterLockHeld(threadid)) ReleaseWriterLock();
				return;
			}
			//восстанавливаем предыдущую блокировку на чтение
			lock(m_Lock) {
				// The counters are assigned outright rather than adjusted. Example: with a cookie
				// count of 2, m_CntReader becomes 2, m_CntWriter becomes 0, and m_Readers gets 2
				// for this thread.
				m_CntReader = cookie.rlockcount;
				m_CntWriter = 0;
				m_Writers.Remove(threadid);
				m_Readers[threadid] = cookie.rlockcount;
				// Reader portions at the head of the queue may now run alongside the restored
				// readers, up to the first queued writer.
				for (int index = 0; index<m_Queue.Count; index++) {
					RWPortion portion = m_Queue[index] as RWPortion;
					if (portion.isWriter) {
						break;
					}
					ActivatePortion(portion);
				}
			}
		}
		//---общая информация по блокировкам
		public int WriterSeqNum {
			get {
				return m_WriterSeqNum;
			}
		}
		/// <summary>
		/// These getters read the fields without taking m_Lock, so the values are snapshots for
		/// diagnostics.
		/// </summary>
		public int GetCurrentR() {
			return m_CntReader ;
		}
		public int GetCurrentW() {
			return m_CntWriter ;
		}
		public int GetCurrentQ() {
			return m_Queue.Count;
		}
		public int GetCurrentTR() {
			return m_Readers.Count;
		}
		public int GetCurrentTW() {
			return m_Writers.Count;
		}
		public ArrayList GetTRHandles() {
			ArrayList retVal = new ArrayList();
			try {
				// The array has 100 spare slots so that entries added after Count is read still
				// fit. Unfilled slots have a null Key, which ends the loop. Any exception is
				// swallowed, and the ids gathered so far are returned.
				DictionaryEntry[] arr = new DictionaryEntry[m_Readers.Count+100];
				m_Readers.CopyTo(arr,0);
				retVal.Clear();
				for (int i = 0; i<arr.Length; i++) {
					if (arr[i].Key == null) {
						break;
					}
					int handle = (int)arr[i].Key;
					retVal.Add(handle);
				}
			}
			catch {}
			return retVal;
		}
		public ArrayList GetTWHandles() {
			ArrayList retVal = new ArrayList();
			try {
				DictionaryEntry[] arr = new DictionaryEntry[m_Writers.Count+100];
				m_Writers.CopyTo(arr,0);
				retVal.Clear();
				for (int i = 0; i<arr.Length; i++) {
					if (arr[i].Key == null) {
						break;
					}
					int handle = (int)arr[i].Key;
					retVal.Add(handle);
				}
			}
			catch {}
			return retVal;
		}
		
		/// <summary>
		/// Adds one reentrant entry for the thread and creates its table slot at 1 if it has none.
		/// </summary>
		private void IncrementReader(int threadid) {
			int countCollisions = 0;
			if (m_Readers.Contains(threadid)) {
				countCollisions = (int)m_Readers[threadid];
			}
			m_Readers[threadid] = countCollisions + 1;
		}
		/// <summary>
		/// Removes the thread's slot when its count falls to zero, so that GetReaderLockHeld turns
		/// false.
		/// </summary>
		private void DecrementReader(int threadid) {
			int countCollisions = (int)m_Readers[threadid];
			countCollisions = countCollisions - 1;
			if (countCollisions == 0) {
				m_Readers.Remove(threadid);
			} else {
				m_Readers[threadid] = countCollisions;
			}
		}
		/// <summary>
		/// When incrementcounter is true, the sequence number is advanced with Interlocked because
		/// readers of WriterSeqNum do not take m_Lock.
		/// </summary>
		private void IncrementWriter(int threadid, bool incrementcounter) {
			int countCollisions = 0;
			if (m_Writers.Contains(threadid)) {
				countCollisions = (int)m_Writers[threadid];
			}
			m_Writers[threadid] = countCollisions + 1;
			if(incrementcounter) {
				Interlocked.Increment(ref m_WriterSeqNum);
			}
		}
		private void DecrementWriter(int threadid) {
			int countCollisions = (int)m_Writers[threadid];
			countCollisions = countCollisions - 1;
			if (countCollisions == 0) {
				m_Writers.Remove(threadid);
			} else {
				m_Writers[threadid] = countCollisions;
			}
		}
		//--- завершение действия текущих блокировок и активация следующих
		private void PopNext() {
			// Portions already activated may still stand at the head until their threads leave;
			// the next one to wake is the first not yet activated.
			int first = 0;
			while (first<m_Queue.Count && (m_Queue[first] as RWPortion).isActivated) {
				first++;
			}
			if (first == m_Queue.Count) {
				return;
			}
			// A writer portion is activated alone. A reader portion is activated together with the
			// reader portions that follow it.
			RWPortion top = m_Queue[first] as RWPortion;
			ActivatePortion(top);
			if (top.isWriter) {
				return;
			}
			// активация нескольких подряд идущих reader
			for (int index = first+1; index<m_Queue.Count; index++) {
				RWPortion portion = m_Queue[index] as RWPortion;
				if (portion.isWriter) {
					return;
				}
				ActivatePortion(portion);
			}
		}
		/// <summary>
		/// Activating twice is ignored, so the counters are never added to twice. The whole group
		/// is counted at once: a reader portion holding 3 threads raises m_CntReader by 3 before
		/// its event is set.
		/// </summary>
		private void ActivatePortion(RWPortion portion) {
			if (portion.isActivated) {
				return;
			}
			if (portion.isWriter) {
			    m_CntWriter += portion.threadCount;
			} else {
			    m_CntReader += portion.threadCount;
			}
			portion.isActivated = true;
			portion.waitHandle.Set();
		}
		//--- добавление порции в очередь
		private RWPortion PushReaderToQueue() {
			RWPortion retVal = null;
			bool bIsCreatePortion = false;
			int oldCountOnWaitHandle = 0;
			try {
				if (m_Queue.Count == 0) {
					bIsCreatePortion = true;
					retVal = GetUnusedPortion(false);
					m_Queue.Add(retVal);
				} else {
					RWPortion top = m_Queue[m_Queue.Count-1] as RWPortion;
					if (top.isWriter) {
						bIsCreatePortion = true;
						retVal = GetUnusedPortion(false);
						m_Queue.Add(retVal);
					} else {
						oldCountOnWaitHandle = top.threadCount;
						retVal = top;
						Interlocked.Increment(ref retVal.threadCount);
					}
				}
			}
			catch (ThreadAbortException) {
				if (retVal != null) {
					if (m_Queue.Count > 0 && m_Queue[m_Queue.Count-1].Equals(retVal)) {
						if (bIsCreatePortion) { 
							m_Queue.RemoveAt(m_Queue.Count-1);
						} else {
							//коррекция для reader
							Interlocked.Exchange(ref retVal.threadCount, oldCountOnWaitHandle);
						}
					}
					if (bIsCreatePortion) {
						retVal.Dispose();
					}
				}
			}
			return retVal;
		}
		/// <summary>
		/// Each writer gets a new portion appended at the tail, so writers keep their arrival
		/// order.
		/// </summary>
		private RWPortion PushWriterToQueue() {
			RWPortion retVal = null;
			try {
				retVal = GetUnusedPortion(true);
				m_Queue.Add(retVal);
			}
			catch (ThreadAbortException) {
				if (retVal != null) {
					if (m_Queue.Count > 0 && m_Queue[m_Queue.Count-1].Equals(retVal)) {
						m_Queue.RemoveAt(m_Queue.Count-1);
					}
					retVal.Dispose();
				}
			}
			return retVal;
		}	
		/// <summary>
		/// Clears up after a wait that ended without a normal entry. If the portion was activated
		/// in the meantime, the entry it was counted for is given back, and the next group is woken
		/// if that brings the count to zero.
		/// </summary>
		private void OnWaitAbort(RWPortion portion) {
			//сбой в captureblock, нарушается целостность m_CntReader,m_CntWriter и queue
			lock(m_Lock) {
				int storedCntWriter = m_CntWriter;
				int storedCntReader = m_CntReader;		
				try {
					if (portion.isActivated) {
						if (portion.isWriter) {
							m_CntWriter--;
							if (m_CntWriter == 0) {
								PopNext();
							}
						} else {
							m_CntReader--;
							if (m_CntReader == 0) {
								PopNext();
							}
						}
					} else {
						// A writer that never woke, stands at the head and is alone in its portion
						// may be holding back reader portions behind it while only readers run.
						// Those reader portions are activated up to the next writer.
						if (portion.isWriter && m_CntReader > 0 && m_CntWriter == 0 && m_Queue.IndexOf(portion) == 0
							&& portion.threadCount <= 1) {
							//это единственный поток,
							//он использовался для блокировки последующих reader'ов
							//разблокировка этих reader'ов
							for (int index = 1; index<m_Queue.Count; index++) {
								RWPortion nextPortion = m_Queue[index] as RWPortion;
								if (nextPortion.isWriter) {
									break;
								}
								ActivatePortion(nextPortion);
							}
						}
					}
				}
				catch (ThreadAbortException) {
					// If an abort hits midway, both counters go back to their values on entry.
					m_CntWriter = storedCntWriter;
					m_CntReader = storedCntReader;
				}
			}
		}
		/// <summary>
		/// Creates a new portion with a fresh event obtained through ResourceCounter, already
		/// counting the calling thread. Portions are never reused.
		/// </summary>
		private RWPortion GetUnusedPortion(bool forwrite) {
			ManualResetEvent decision = ResourceCounter.CreateEvent(false);
			RWPortion portion = new RWPortion();
			portion.isWriter = forwrite;
			portion.threadCount = 1;
			portion.waitHandle = decision;
			return portion;
		}
	}
	/// <summary>
	/// A group of queued threads that wake together on a shared event. threadCount is the number of
	/// threads still attached to the group, and isActivated marks the point where that number was
	/// added to the lock's counter.
	/// </summary>
	internal class RWPortion {
		public bool isWriter;
		public ManualResetEvent waitHandle;
		public int threadCount;
		public bool isActivated;
		public void Dispose() {
			if (waitHandle != null) {
				ResourceCounter.DisposeEvent(ref waitHandle);
			}
		}
	}
	/// <summary>
	/// Holds the reader entry count that UpgradeToWriterLock released, so that
	/// DowngradeFromWriterLock can restore it.
	/// </summary>
	internal class RWUpgradeCookie {
		public int rlockcount;
	}
}
