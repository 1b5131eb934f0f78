/*
 * Implements a reentrant reader-writer lock keyed by the id from Utils.GetCurrentThreadId, with a
 * first-in, first-out queue of waiting batches. A request that cannot be granted at once goes into
 * an RWPortion. Consecutive reader requests share the portion at the tail of m_Queue, each writer
 * request gets its own portion, and the requesting threads block on that portion's wait handle.
 * When a release brings a global counter to zero, PopNext activates the next batch: it adds the
 * batch's thread count to the counters and signals the handle, so a woken waiter only has to
 * record its own hold. Counters and queue are changed under m_Lock, and most steps have
 * ThreadAbortException handlers that roll the counters back.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using ActivationLib.Objects;
using ActivationLib.LogServer;

namespace ActivationLib.Service
{
  internal class LanvariaRWLock
  {
    /// <summary>
    /// Guards the counters, the queue and the state of each portion. PopNext, ActivatePortion and
    /// the two queue pushes expect to run while it is held. Monitor locks are reentrant, so
    /// OnWaitAbort can take it again from inside the acquire paths.
    /// </summary>
    object m_Lock = new object();
    /// <summary>
    /// Counts holds, not threads. A thread that reenters adds one per call, and ActivatePortion
    /// adds a whole portion's threadCount at once, before those threads wake.
    /// </summary>
    volatile int m_CntReader=0; //сейчас сколько ридеров
    volatile int m_CntWriter=0; //сейчас сколько писателей

    //хэши для быстрого разрешения вопросов обработки locked состояния для текущей нити
    Hashtable m_Readers = Hashtable.Synchronized(new Hashtable());// номер нити,количество ее запросов
    /// <summary>
    /// Same shape as m_Readers, for writer holds. This includes the nested writer holds that a
    /// reader request takes while its thread holds the writer lock.
    /// </summary>
    Hashtable m_Writers = Hashtable.Synchronized(new Hashtable());
    /// <summary>
    /// Holds RWPortion batches in arrival order. An activated portion stays here until its last
    /// thread leaves, which is why PopNext skips activated portions at the front.
    /// </summary>
    ArrayList m_Queue = new ArrayList();
    /// <summary>
    /// Bumped through IncrementWriter on every writer acquisition, reentrant ones included, so a
    /// changed WriterSeqNum shows that a writer held the lock in between.
    /// </summary>
    int m_WriterSeqNum=0;

    public LanvariaRWLock()
    {
    }
    ~LanvariaRWLock()
    {                     
    }

    private void SetCntReader(int val, string tag)
    {
      m_CntReader = val;
      ServiceLog.Write("RW", "reader set to " + val.ToString() +" (" + tag +")");
    }
    private void SetCntWriter(int val, string tag)
    {
      m_CntWriter = val;
      ServiceLog.Write("RW", "writer set to " + val.ToString() + " (" + tag + ")");
    }
    /// <summary>
    /// timeout is passed to WaitOne in milliseconds, and -1 waits without limit. On timeout the
    /// method throws ApplicationException after undoing its queue entry. A thread that already
    /// holds the writer lock gets one more writer hold instead, and ReleaseReaderLock later gives
    /// that hold back.
    /// </summary>
    public void AcquireReaderLock(int timeout)
    {
      RWPortion portion = null;
      int threadid = Utils.GetCurrentThreadId();
      bool bAborted = false;
      //если пишущий, то надо захватывать писательский замок,
      //чтобы не запутаться. Имеет смысл обрабатывать стандартный
      //случай - чтение-чтение и запись-запись-чтение, но не все остальное
      if (GetWriterLockHeld(threadid))
      {
        AcquireWriterLock(timeout);
        return;
      }

      // Saved so the abort handlers can put this thread's m_Readers entry back exactly as it was.
      int threadcount = GetReaderLockCountForThread(threadid);
      try
      {
        lock (m_Lock)
        {
          int origreader = m_CntReader;
          try
          {
            //если уже захвачен этой нитью, то увеличиваем количество в portion'е
            if (GetReaderLockHeld(threadid))
            {
              // A reentrant reader is granted even when a writer is queued: a queued writer waits
              // for m_CntReader to reach zero, and that cannot happen while this thread waits
              // holding its earlier hold.
              m_CntReader++;
              IncrementReader(threadid);
              return;
            }
            //если в очереди ничего нет и никто сейчас не пишет, то захватывается чтение
            if (m_CntWriter == 0)
            {
              if (m_Queue.Count == 0)
              {
                //никто не пишет - резонно сразу захватить
                m_CntReader++;
                IncrementReader(threadid);
                return;
              }
              else if (m_Queue.Count == 1)
              {
                // With one portion queued, a new reader may go straight in only if that portion
                // holds readers who have already been woken. A waiting writer portion, or a
                // portion not yet woken, makes it queue behind.
                portion = m_Queue[0] as RWPortion;
                //если слово так и не сказано, считать можно сразу!
                if (portion.isActivated && portion.isWriter == false)
                {
                  m_CntReader++;
                  IncrementReader(threadid);
                  return;
                }
              }
            }
            //помещение заявки в FIFO-очередь
            portion = PushReaderToQueue();
          }
          catch (ThreadAbortException)
          {
            // если нить умерла, то число захватов должно быть восстановлено
            m_CntReader = origreader;
            if (threadcount == 0)
              m_Readers.Remove(threadid);
            else
              m_Readers[threadid] = threadcount;
            if (portion != null)
            {
              int threadnum = Interlocked.Decrement(ref portion.threadCount);
              if (threadnum == 0)
              {
                m_Queue.Remove(portion);
                portion.Dispose();
              }
              portion = null;
            }
          }
        }
        // The wait happens outside m_Lock so releasing threads can get in. When the handle is
        // signalled, ActivatePortion has already counted this thread in the global counter, so
        // only the per-thread table is updated here.
        try
        {
          //если захват заявки не сработал, то ждем
          if (timeout == -1)
          {
            //ждем сколько необходимо - тут все понятно
            portion.waitHandle.WaitOne();
            IncrementReader(threadid);
          }
          else
          {
            if (portion.waitHandle.WaitOne(timeout, false))
            {
              IncrementReader(threadid);
            }
            else
            {
              // тайм-аут.
              bAborted = true;
              // Setting bAborted makes the finally block call OnWaitAbort. That covers the race
              // where the portion was activated just after the wait gave up, and gives back the
              // hold that was granted.
              throw new ApplicationException("Возврат произошел из-за превышения времени ожидания");
              
            }
          }
        }
        catch (ThreadAbortException)
        {
          // если нить умерла, то число захватов должно быть восстановлено
          bAborted = true;
          if (threadcount == 0)
            m_Readers.Remove(threadid);
          else
            m_Readers[threadid] = threadcount;
        }
        finally
        {
          lock (m_Lock)
          {
            // threadnum is captured before the decrement so that an abort inside this block can
            // restore threadCount and repeat the decrement exactly once.
            int threadnum = portion.threadCount;
            try
            {
              if (bAborted)
              {
                OnWaitAbort(portion);
              }
              //если потоков больше нет - убираем портфель
              threadnum = Interlocked.Decrement(ref portion.threadCount);
              // The last thread of a portion to leave removes the portion from m_Queue and
              // disposes it.
              if (threadnum == 0)
              {
                m_Queue.Remove(portion);
                portion.Dispose();
              }
              portion = null;
            }
            catch (ThreadAbortException)
            {
              if (portion != null)
              {
                OnWaitAbort(portion);
                if (threadcount == 0)
                  m_Readers.Remove(threadid);
                else
                  m_Readers[threadid] = threadcount;
                Interlocked.Exchange(ref portion.threadCount, threadnum);
                threadnum = Interlocked.Decrement(ref portion.threadCount);
                if (threadnum == 0)
                {
                  m_Queue.Remove(portion);
                  portion.Dispose();
                }
                portion = null;
              }
            }
          }
        }
      }
      catch (ThreadAbortException)
      {
        // Final cleanup when an abort lands outside the inner handlers while this thread is still
        // counted in a portion.
        if (portion != null)
        {
          lock (m_Lock)
          {
            OnWaitAbort(portion);
            if (threadcount == 0)
              m_Readers.Remove(threadid);
            else
              m_Readers[threadid] = threadcount;
            int threadnum = Interlocked.Decrement(ref portion.threadCount);
            if (threadnum == 0)
            {
              m_Queue.Remove(portion);
              portion.Dispose();
            }
            portion = null;
          }
        }
      }
    }
    /// <summary>
    /// Releases one reader hold of the calling thread. When the global reader count reaches zero,
    /// PopNext wakes the next queued batch. The per-thread entry is lowered after m_Lock is left.
    /// </summary>
    public void ReleaseReaderLock()
    {
      int threadid = Utils.GetCurrentThreadId();
      if (!GetReaderLockHeld(threadid))
      {
        // A reader request under a held writer lock took a nested writer entry.
        if (GetWriterLockHeld(threadid))
        {
          ReleaseWriterLock();
          return;
        }
        throw new ApplicationException("Thread does not have reader lock");
      }
      int readercount = GetReaderLockCountForThread(threadid);
      bool bRemoved = false;
      try
      {
        lock (m_Lock)
        {
          int origreader = m_CntReader;
          try
          {
            m_CntReader--;
            if (m_CntReader == 0)
            {
              PopNext();
            }
            // bRemoved records that the global decrement is done, so the abort handlers below do
            // not decrement a second time.
            bRemoved = true;
          }
          catch (ThreadAbortException)
          {
            if (bRemoved == false)
            {
              m_CntReader = origreader;
              m_CntReader--;
              if (m_CntReader == 0)
              {
                PopNext();
              }
              bRemoved = true;
            }
          }
        }
        DecrementReader(threadid);
      }
      catch (ThreadAbortException)
      {
        if (bRemoved == false)
        {
          lock (m_Lock)
          {
            m_CntReader--;
            if (m_CntReader == 0)
            {
              PopNext();
            }
          }
        }
        // Restores the per-thread count read at the start and then decrements once, so the thread
        // ends with exactly one hold fewer; for example, a readercount of 2 leaves 1.
        m_Readers[threadid] = readercount;
        DecrementReader(threadid);
      }
    }
    public bool IsReaderLockHeld
    {
      get
      {
        int threadid = Utils.GetCurrentThreadId();
        // Reads the synchronized Hashtable without m_Lock.
        return (m_Readers.Contains(threadid));
      }
    }
    public bool GetReaderLockHeld(int threadid)
    {
      return (m_Readers.Contains(threadid));
    }
    public int GetReaderLockCountForThread(int threadid)
    {
      // A thread with no entry gets 0.
      int ret = 0;
      if (m_Readers.Contains(threadid))
        ret = (int)m_Readers[threadid];
      return ret;
    }
    /// <summary>
    /// Granted at once only when no holds exist at all, or when the thread already holds a writer
    /// hold. Otherwise a new writer portion is always queued, even when the queue is empty, and the
    /// thread waits for PopNext. Reader holds of the same thread are not special-cased here;
    /// UpgradeToWriterLock releases them first. Timeout rules match AcquireReaderLock.
    /// </summary>
    public void AcquireWriterLock(int timeout)
    {
      RWPortion portion = null;
      int threadid = Utils.GetCurrentThreadId();
      bool bAborted = false;

      int threadcount = GetWriterLockCountForThread(threadid);
      try
      {
        lock (m_Lock)
        {
          int origwriter = m_CntWriter;
          try
          {
            if (GetWriterLockHeld(threadid))
            {
              // A reentrant writer adds one hold to the global counter and to its own entry.
              m_CntWriter++;
              IncrementWriter(threadid,true);
              return;
            }
            //если ничего не заблокировано захватываем
            if (m_CntReader == 0 && m_CntWriter == 0)
            {
              m_CntWriter++;
              IncrementWriter(threadid,true);
              return;
            }
            //помещение заявки в FIFO-очередь
            portion = PushWriterToQueue( );
          }
          catch (ThreadAbortException)
          {
            // если нить умерла, то число захватов должно быть восстановлено
            m_CntWriter = origwriter;
            if (threadcount == 0)
              m_Writers.Remove(threadid);
            else
              m_Writers[threadid] = threadcount;
            if (portion != null)
            {
              int threadnum = Interlocked.Decrement(ref portion.threadCount);
              if (threadnum == 0)
              {
                m_Queue.Remove(portion);
                portion.Dispose();
              }
              portion = null;
            }
          }
        }
        try
        {
          //если захват заявки не сработал, то ждем
          if (timeout == -1)
          {
            //ждем сколько необходимо - тут все понятно
            portion.waitHandle.WaitOne();
            IncrementWriter(threadid,true);
          }
          else
          {
            if (portion.waitHandle.WaitOne(timeout, false))
            {
              IncrementWriter(threadid,true);
            }
            else
            {
              // тайм-аут. 
              bAborted = true;
              throw new ApplicationException("Возврат произошел из-за превышения времени ожидания");
            }
          }
        }
        catch (ThreadAbortException)
        {
          // если нить умерла, то число захватов должно быть восстановлено
          bAborted = true;
          if (threadcount == 0)
            m_Writers.Remove(threadid);
          else
            m_Writers[threadid] = threadcount;
        }
        finally
        {
          lock (m_Lock)
          {
            int threadnum = portion.threadCount;
            try
            {
              //если мы получили выброс то надо восстановить значения захватов
              if (bAborted)
              {
                OnWaitAbort(portion);
              }
              //если потоков больше нет - убираем портфель
              threadnum = Interlocked.Decrement(ref portion.threadCount);
              if (threadnum == 0)
              {
                m_Queue.Remove(portion);
                portion.Dispose();
              }
              portion = null;
            }
            catch (ThreadAbortException)
            {
              if (portion != null)
              {
                OnWaitAbort(portion);
                if (threadcount == 0)
                  m_Writers.Remove(threadid);
                else
                  m_Writers[threadid] = threadcount;
                Interlocked.Exchange(ref portion.threadCount, threadnum);
                threadnum = Interlocked.Decrement(ref portion.threadCount);
                if (threadnum == 0)
                {
                  m_Queue.Remove(portion);
                  portion.Dispose();
                }
                portion = null;
              }
            }
          }
        }
      }
      catch (ThreadAbortException)
      {
        if (portion != null)
        {
          lock (m_Lock)
          {
            OnWaitAbort(portion);
            if (threadcount == 0)
              m_Writers.Remove(threadid);
            else
              m_Writers[threadid] = threadcount;
            int threadnum = Interlocked.Decrement(ref portion.threadCount);
            if (threadnum == 0)
            {
              m_Queue.Remove(portion);
              portion.Dispose();
            }
            portion = null;
          }
        }
      }
    }
    /// <summary>
    /// Mirrors ReleaseReaderLock for the writer side. Here bAborted marks that the global decrement
    /// has been done; it does not mean that anything failed.
    /// </summary>
    public void ReleaseWriterLock()
    {
      int threadid = Utils.GetCurrentThreadId();
      if (!GetWriterLockHeld(threadid))
      {
        throw new ApplicationException("Thread does not have writer lock");
      }
      int writercount = GetWriterLockCountForThread(threadid);
      bool bAborted = false;
      try
      {
        lock (m_Lock)
        {
          int origwriter = m_CntWriter;
          try
          {
            m_CntWriter--;
            if (m_CntWriter == 0)
            {
              PopNext();
            }
            bAborted = true;
          }
          catch (ThreadAbortException)
          {
            if (bAborted == false)
            {
              m_CntWriter = origwriter;
              m_CntWriter--;
              if (m_CntWriter == 0)
              {
                PopNext();
              }
              bAborted = true;
            }
          }
        }
        DecrementWriter(threadid);
      }
      catch (ThreadAbortException)
      {
        if (bAborted == false)
        {
          lock (m_Lock)
          {
            m_CntWriter--;
            if (m_CntWriter == 0)
            {
              PopNext();
            }
          }
        }
        // Resets the entry to its starting count and then takes exactly one hold off.
        m_Writers[threadid] = writercount;
        DecrementWriter(threadid);
      }
    }
    public bool IsWriterLockHeld
    {
      get
      {
        int threadid = Utils.GetCurrentThreadId();
        return (m_Writers.Contains(threadid));
      }
    }
    public bool GetWriterLockHeld(int threadid)
    {
      return (m_Writers.Contains(threadid));
    }
    public int GetWriterLockCountForThread(int threadid)
    {
      int ret = 0;
      if (m_Writers.Contains(threadid))
        ret = (int)m_Writers[threadid];
      return ret;
    }
    /// <summary>
    /// Releases every writer hold, then every reader hold, of the calling thread, one at a time, so
    /// each release can wake queued batches. It does nothing for a thread that holds nothing.
    /// </summary>
    public void ReleaseLock()
    {
      while (this.IsWriterLockHeld)
        ReleaseWriterLock();
      while (this.IsReaderLockHeld)
        ReleaseReaderLock();
    }
    /// <summary>
    /// Gives up all reader holds and then waits for a writer hold. Nothing is held between the two
    /// steps, so other queued requests may run first; WriterSeqNum can show whether another writer
    /// got in. The returned cookie carries the reader count for DowngradeFromWriterLock; two reader
    /// holds, for example, give an rlockcount of 2.
    /// </summary>
    public object UpgradeToWriterLock(int timeout)
    {
      int threadid = Utils.GetCurrentThreadId();
      int readercount = GetReaderLockCountForThread(threadid);
      RWUpgradeCookie cookie = new RWUpgradeCookie();
      cookie.rlockcount = readercount;
      for (int ic = 0; ic < readercount; ic++)
        ReleaseReaderLock();
      AcquireWriterLock(timeout);
      return cookie;
    }
    public void DowngradeFromWriterLock(ref object lc)
    {
      int threadid = Utils.GetCurrentThreadId();
      RWUpgradeCookie cookie = lc as RWUpgradeCookie;

      // With no cookie or a zero count, the thread just gives up all its writer holds.
      if (cookie == null || cookie.rlockcount == 0)
      {
        while (GetWriterLockHeld(threadid))
        {
          ReleaseWriterLock();
        }
        return;
      }
      lock (m_Lock)
      {
        // Overwrites both global counters and drops every writer hold of this thread at once. This
        // relies on the calling thread being the only holder at that moment.
        m_CntReader = cookie.rlockcount;
        m_CntWriter = 0;
        m_Writers.Remove(threadid);
        m_Readers[threadid] = cookie.rlockcount;
        // Wakes queued reader portions from the front up to the first writer portion, as they can
        // now share the lock with this thread.
        for (int ic = 0; ic < m_Queue.Count; ic++)
        {
          RWPortion oPortion2 = m_Queue[ic] as RWPortion;
          if (oPortion2.isWriter)
            break;
          ActivatePortion(oPortion2);
        }
      }
    }
    public int WriterSeqNum
    {
      get
      {
        return this.m_WriterSeqNum;
      }
    }
    //for monitoring purposes
    public int GetCurrentR()
    {
      // The monitoring getters read without m_Lock, so their values are snapshots that may already
      // be stale.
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
    public ArrayList GetTRHandles()
    {
      ArrayList al = new ArrayList();
      try
      {
        // Sized 100 above Count so that entries added between reading Count and CopyTo still fit.
        // Unused slots keep a null Key, which ends the loop. Any exception returns whatever was
        // collected so far.
        DictionaryEntry[] entries = new DictionaryEntry[m_Readers.Count + 100];
        m_Readers.CopyTo(entries, 0);
        al.Clear();
        for (int ic = 0; ic < entries.Length; ic++)
        {
          if (entries[ic].Key == null)
            break;
          int threadid = (int)entries[ic].Key;
          al.Add(threadid);
        }
      }
      catch
      {
      }
      return al;
    }
    public ArrayList GetTWHandles()
    {
      ArrayList al = new ArrayList();
      try
      {
        // Same copy-and-scan as GetTRHandles, over the writer table.
        DictionaryEntry[] entries = new DictionaryEntry[m_Writers.Count + 100];
        m_Writers.CopyTo(entries, 0);
        al.Clear();
        for (int ic = 0; ic < entries.Length; ic++)
        {
          if (entries[ic].Key == null)
            break;
          int threadid = (int)entries[ic].Key;
          al.Add(threadid);
        }
      }
      catch
      {
      }
      return al;
    }
    //~for monitoring purposes

    //internals
    private void IncrementReader(int threadid)
    {
      // A missing entry counts as 0, so a first hold stores 1.
      int threaccount = 0;
      if (m_Readers.Contains(threadid))
      {
        threaccount = (int)m_Readers[threadid];
      }
      m_Readers[threadid] = threaccount + 1;
    }
    private void DecrementReader(int threadid)
    {
      // Requires an existing entry; the unboxing cast throws when the entry is missing. The entry
      // is removed when it reaches zero, so Contains always means at least one hold.
      int threaccount = (int)m_Readers[threadid];
      threaccount--;
      if (threaccount == 0)
      {
        m_Readers.Remove(threadid);
      }
      else
      {
        m_Readers[threadid] = threaccount;
      }
    }
    private void IncrementWriter(int threadid, bool incrementcounter)
    {
      int threaccount = 0;
      if (m_Writers.Contains(threadid))
      {
        threaccount = (int)m_Writers[threadid];
      }
      m_Writers[threadid] = threaccount + 1;
      // Every call shown passes true, so WriterSeqNum counts each writer acquisition.
      if (incrementcounter)
      {
        Interlocked.Increment(ref m_WriterSeqNum);       
      }
    }
    private void DecrementWriter(int threadid)
    {
      int threaccount = (int)m_Writers[threadid];
      threaccount--;
      if (threaccount == 0)
        m_Writers.Remove(threadid);
      else
        m_Writers[threadid] = threaccount;
    }
    /// <summary>
    /// Must run under m_Lock. It skips activated portions at the front, activates the first one not
    /// yet activated, and if that is a reader portion also activates the reader portions behind it
    /// up to the next writer. For example, a queue of [activated W, R, W] wakes only R and leaves
    /// the last W waiting.
    /// </summary>
    private void PopNext()
    {
      // если очередь пуста то уходим
      if (m_Queue.Count == 0)
      {
        return;
      }
      // вызывается внутри лока
      //если следующий писатель, то можно будить его и уходить
      int first = 0;
      while (first < m_Queue.Count && ((RWPortion)m_Queue[first]).isActivated)
        first++;
      // Every queued portion is already activated, so there is nothing left to wake.
      if (first == m_Queue.Count)
      {
        return;
      }
      RWPortion oPortion = m_Queue[first] as RWPortion;
      ActivatePortion(oPortion);
      if (oPortion.isWriter == false)
      {
        //если следующий в очереди читатель, будим всех остальных читателей в очереди
        for (int ic = first + 1; ic < m_Queue.Count; ic++)
        {
          RWPortion oPortion2 = m_Queue[ic] as RWPortion;
          if (oPortion2.isWriter)
            break;
          ActivatePortion(oPortion2);
        }
      }
    }
    private void ActivatePortion(RWPortion portion)
    {
      //уже разбудили
      if (portion.isActivated) return;
      if (portion.isWriter)
      {
        // The whole batch's threadCount is added at once, so each woken thread already counts as a
        // holder before it runs.
        m_CntWriter += portion.threadCount;
      }
      else
      {
        m_CntReader += portion.threadCount;
      }
      portion.isActivated = true;
      portion.waitHandle.Set();
    }
    // претендуем на чтение
    private RWPortion PushReaderToQueue()
    {
      // Joins the tail portion when it is a reader portion, otherwise appends a new one.
      // threadCountReset and bNew let the abort handler undo exactly the step that was taken.
      RWPortion oPortion = null;
      bool bNew = false;
      int threadCountReset = 0;
      try
      {
        if (m_Queue.Count == 0)
        {
          bNew = true;
          oPortion = GetUnusedPortion(false);
          m_Queue.Add(oPortion);
        }
        else
        {
          //смотрим - если последний в очереди - записываюший, то заводим портфель на чтение
          RWPortion lastob = m_Queue[m_Queue.Count - 1] as RWPortion;
          if (lastob.isWriter)
          {
            bNew = true;
            oPortion = GetUnusedPortion(false);
            m_Queue.Add(oPortion);
          }
          else
          {
            threadCountReset = lastob.threadCount;
            oPortion = lastob;
            Interlocked.Increment(ref oPortion.threadCount);
          }
        }
      }
      catch (ThreadAbortException)
      {
        if (oPortion != null)
        {
          if ((m_Queue.Count > 0) && ((RWPortion)(m_Queue[m_Queue.Count - 1])).Equals(oPortion))
          {
            if (bNew)
            {
              m_Queue.RemoveAt(m_Queue.Count - 1);
            }
            else
            {
              Interlocked.Exchange(ref oPortion.threadCount, threadCountReset);
            }
          }
          if (bNew)
          {
            oPortion.Dispose();
          }
        }
      }
      return oPortion;
    }
    private RWPortion PushWriterToQueue()
    {
      RWPortion oPortion = null;
      try
      {
        // Writers never share a portion, so each writer is woken alone.
        oPortion = GetUnusedPortion(true);
        m_Queue.Add(oPortion);
      }
      catch (ThreadAbortException)
      {
        if (oPortion != null)
        {
          if ((m_Queue.Count > 0) && ((RWPortion)(m_Queue[m_Queue.Count - 1])).Equals(oPortion))
          {
            m_Queue.RemoveAt(m_Queue.Count - 1);
          }
          oPortion.Dispose();
        }
      }
      return oPortion;
    }
    /// <summary>
    /// Called when a waiter gives up. If its portion was already activated, the hold it was granted
    /// is returned, and PopNext runs if that empties the counter. If not, see the condition below.
    /// </summary>
    private void OnWaitAbort(RWPortion portion)
    {
      lock (m_Lock)
      {
        int origwriter = m_CntWriter;
        int origreader = m_CntReader;
        try
        {
          if (portion.isActivated)
          {
            if (portion.isWriter)
            {
              m_CntWriter--;
              if (m_CntWriter == 0)
              {
                PopNext();
              }
            }
            else
            {
              m_CntReader--;
              if (m_CntReader == 0)
              {
                PopNext();
              }
            }
          }
          else
          {
            // This is the case where the giving-up thread is the only one in the writer portion at
            // the head, while readers hold the lock and no writer does. The reader portions behind
            // it were waiting only on this writer, so they are woken now.
            if ((portion.isWriter) && (m_CntReader > 0) && (m_CntWriter == 0) && (m_Queue.IndexOf(portion) == 0) && (portion.threadCount <= 1))
            {
              // отменили ожидание следующей портфели писателей - надо будить читателей
              for (int ic = 1; ic < m_Queue.Count; ic++)
              {
                RWPortion oPortion2 = m_Queue[ic] as RWPortion;
                if (oPortion2.isWriter)
                  break;
                ActivatePortion(oPortion2);
              }
            }
          }
        }
        catch (ThreadAbortException)
        {
          // Puts both counters back if an abort interrupts the adjustment.
          m_CntWriter = origwriter;
          m_CntReader = origreader;
        }
      }
    }
    // получить портфель
    private RWPortion GetUnusedPortion(bool forwrite)
    {
      // ResourceCounter.CreateEvent supplies the ManualResetEvent that waiters of this portion
      // block on.
      ManualResetEvent wait = ResourceCounter.CreateEvent(false);
      RWPortion oPortion = new RWPortion();
      oPortion.isWriter = forwrite;
      // Starts at 1 for the thread that creates the portion; reader threads that join later add to
      // it.
      oPortion.threadCount = 1;
      oPortion.waitHandle = wait;
      return oPortion;
    }
  }
}
