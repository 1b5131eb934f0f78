/*
 * Waits on kernel events and WaitHandles through Win32 calls, and on a thread that runs a Windows
 * Forms message loop it keeps waking for queued input while it waits. WaitForEventsCtrl is the
 * core: with no message loop it waits directly, and otherwise it loops over
 * MsgWaitForMultipleObjectsEx. Depending on the mode it may first hand the real wait to a helper
 * thread running WaitEventAsync, which reports back through a shared CEventChecker and its done
 * event. Static tables of thread ids let other code abandon a thread's wait, and the MsgWaitMode
 * setting, cached in a static field, switches loop behaviours on. StopChecker runs on every exit
 * from the loop so the helper thread does not outlive the wait.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using ActivationLib.LogServer;

namespace ActivationLib.Objects.Static
{
  internal class ApiEvent
  {
    /// <summary>
    /// Return codes of the Win32 wait functions; WAIT_TIMEOUT (0x102 = 258) equals
    /// WaitHandle.WaitTimeout, so managed and native paths report a timeout with the same number.
    /// </summary>
    public const uint
      WAIT_ABANDONED = 0x00000080,
      WAIT_OBJECT_0 = 0x00000000,
      WAIT_TIMEOUT = 0x00000102,
      WAIT_FAILED = 0xFFFFFFFF,
      WAIT_IO_COMPLETION = 0x000000C0;
    /// <summary>
    /// Queue-status bits for the wake mask; only QS_ALLEVENTS is passed to
    /// MsgWaitForMultipleObjectsEx.
    /// </summary>
    private const uint
      QS_ALLEVENTS = 0x04BF,
      QS_ALLINPUT = 0x04FF,
      QS_ALLPOSTMESSAGE = 0x0100,
      QS_HOTKEY = 0x0080,
      QS_INPUT = QS_MOUSE | QS_KEY | QS_RAWINPUT,
      QS_KEY = 0x0001,
      QS_MOUSE = QS_MOUSEMOVE | QS_MOUSEBUTTON,
      QS_MOUSEBUTTON = 0x0004,
      QS_MOUSEMOVE = 0x0002,
      QS_PAINT = 0x0020,
      QS_POSTMESSAGE = 0x0008,
      QS_RAWINPUT = 0x0400,
      QS_SENDMESSAGE = 0x0040,
      QS_TIMER = 0x0010;

    /// <summary>
    /// Flags for MsgWaitForMultipleObjectsEx: MWMO_ALERTABLE lets queued APCs end the wait with
    /// WAIT_IO_COMPLETION, and MWMO_INPUTAVAILABLE wakes on input already in the queue.
    /// </summary>
    private const uint
      MWMO_WAITANY = 0x0000,
      MWMO_WAITALL = 0x0001,
      MWMO_ALERTABLE = 0x0002,
      MWMO_INPUTAVAILABLE = 0x0004;

    #region external

    [DllImport("kernel32.dll", EntryPoint = "CreateEventW", CharSet = CharSet.Unicode)]
    private static extern IntPtr CreateEvent(
       IntPtr lpEventAttributes,
       bool bManualReset,
       bool bInitialState, string lpName
     );

    [DllImport("kernel32.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Unicode)]
    public static extern bool CloseHandle(IntPtr hObject);

    [DllImport("kernel32.dll", EntryPoint = "SetEvent", CharSet = CharSet.Unicode)]
    public static extern bool SetEvent(IntPtr hObject);

    [DllImport("kernel32.dll", EntryPoint = "ResetEvent", CharSet = CharSet.Unicode)]
    public static extern bool ResetEvent(IntPtr hObject);

    [DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject", CharSet = CharSet.Unicode)]
    private static extern uint
      WaitForSingleObject(
      IntPtr hObject,
      uint timeout
    );

    [DllImport("kernel32.dll", EntryPoint = "WaitForMultipleObjects", CharSet = CharSet.Unicode)]
    private static extern uint
      WaitForMultipleObjects(
      uint nCount,
      [MarshalAs(UnmanagedType.LPArray)]
      IntPtr[] lpHandles,
      bool WaitAll,
      uint timeout
    );

    [DllImport("kernel32.dll", EntryPoint = "WaitForMultipleObjectsEx", CharSet = CharSet.Unicode)]
    private static extern uint
      WaitForMultipleObjectsEx(
      uint nCount,
      [MarshalAs(UnmanagedType.LPArray)]
      IntPtr[] lpHandles,
      bool WaitAll,
      uint timeout,
      bool ballertable
    );

    [DllImport("user32.dll", EntryPoint = "MsgWaitForMultipleObjectsEx", CharSet = CharSet.Unicode)]
    private static extern uint
      MsgWaitForMultipleObjectsEx(
      uint nCount,
      [MarshalAs(UnmanagedType.LPArray)]
      IntPtr[] lpHandles,
      uint timeout,
      uint waketype,
      uint flags
    );

    #endregion external


    private ApiEvent()
    { }
    /// <summary>
    /// Always makes a manual-reset event with default security; a null name gives an unnamed event.
    /// </summary>
    public static IntPtr CreateEvent(bool initialstate, string name)
    {

      return CreateEvent(IntPtr.Zero, true, initialstate, name);
    }
    public static bool WaitForEvent(IntPtr hObject, int timeout)
    {
      // An int timeout of -1 casts to 0xFFFFFFFF, which Win32 treats as an infinite wait.
      uint ret = WaitForSingleObject(hObject, (uint)timeout);
      // Timeout, abandonment and failure all give false.
      return ret == WAIT_OBJECT_0;


    }

    /// <summary>
    ////  "Do not call this methid from the main thread!!"
    /// </summary>
    public static int WaitAny(WaitHandle[] events, int timeout)
    {
      // Each WaitHandle is turned into a native handle through Utils.GetWaitHandle before the
      // array is marshalled.
      IntPtr[] handles = new IntPtr[events.Length];
      for (int i = 0; i < events.Length; i++)
        handles[i] = Utils.GetWaitHandle(events[i]);
      // Wait-any and not alertable; the result is WAIT_OBJECT_0 plus the index, WAIT_ABANDONED
      // plus the index, WAIT_TIMEOUT, or WAIT_FAILED, which casts to -1.
      uint ret =
        WaitForMultipleObjectsEx((uint)handles.Length, handles, false, (uint)timeout, false);
      // Both branches return the raw code cast to int.
      if (ret != WAIT_TIMEOUT)
        return (int)ret;
      else
        return (int)WAIT_TIMEOUT;  // timeout
    }


    /// <summary>
    ////  "Do not call this methid from the main thread!!"
    /// </summary>
    public static int WaitAny(IntPtr[] handles, int timeout)
    {
      // Same call as the WaitHandle overload, but it takes handles the caller already holds.
      uint ret =
        WaitForMultipleObjectsEx((uint)handles.Length, handles, false, (uint)timeout, false);
      if (ret != WAIT_TIMEOUT)
        return (int)ret;
      else
        return (int)WAIT_TIMEOUT;  // timeout
    }
    public static uint MsgWaitForMultipleObjectsEx_Any(WaitHandle[] events, uint timeout)
    {
      IntPtr[] handles = new IntPtr[events.Length];
      for (int i = 0; i < events.Length; i++)
        handles[i] = Utils.GetWaitHandle(events[i]);
      // Wakes on any queued event except raw input, and also on input that arrived before the
      // call; a return of handles.Length means input is waiting.
      uint mask = QS_ALLEVENTS;
      uint type = MWMO_INPUTAVAILABLE | MWMO_ALERTABLE;
      uint ret =
         ApiEvent.MsgWaitForMultipleObjectsEx(
          (uint)handles.Length, handles, timeout,
           mask, type
        );
      return ret;
    }
    public static uint MsgWaitForMultipleObjectsEx_All(WaitHandle[] events, uint timeout)
    {
      IntPtr[] handles = new IntPtr[events.Length];
      for (int i = 0; i < events.Length; i++)
        handles[i] = Utils.GetWaitHandle(events[i]);
      uint mask = QS_ALLEVENTS;
      // MWMO_WAITALL requires every handle to be signalled and input to be available before the
      // call returns with handles.Length.
      uint type = MWMO_INPUTAVAILABLE | MWMO_ALERTABLE | MWMO_WAITALL;
      uint ret =
      ApiEvent.MsgWaitForMultipleObjectsEx(
       (uint)handles.Length, handles, timeout,
        mask, type
        );
      return ret;
    }

    /// <summary>
    /// State shared by the waiting loop and the helper thread: res is written before isset, so a
    /// loop that sees isset reads a finished result. The state field runs 0 (not started), 1
    /// (helper waiting), 2 (helper finished) and 3 (stopped by the caller).
    /// </summary>
    private class CEventChecker
    {
      public volatile bool isset;
      public WaitHandle[] whs;
      public volatile bool allmode;
      public volatile int timeout;
      public volatile int res = -1;
      public ManualResetEvent done = new ManualResetEvent(false);
      public Thread thread;
      public int state;
    }

    public static bool WaitForEventCtrl(WaitHandle re, int timeout)
    {
      int res = WaitForEventsCtrl(new WaitHandle[] { re }, timeout, false);
      return res == (int)WAIT_OBJECT_0;
    }
    public static int WaitForEventsCtrlAny(WaitHandle[] whs, int timeout)
    {
      return WaitForEventsCtrl(whs, timeout, false);
    }
    public static int WaitForEventsCtrlAll(WaitHandle[] whs, int timeout)
    {
      return WaitForEventsCtrl(whs, timeout, true);
    }

    /// <summary>
    /// Ids of every thread that entered the message-loop wait; entries stay until FreeAbandons.
    /// </summary>
    private static Hashtable m_WndThreadsAll = new Hashtable();
    /// <summary>
    /// Ids whose waits must end with WAIT_ABANDONED; the loop checks this table on each pass.
    /// </summary>
    private static Hashtable m_WndThreadsAbandon = new Hashtable();
    public static void FreeAbandons()
    {
      m_WndThreadsAbandon.Clear();
      m_WndThreadsAll.Clear();
      m_WndThreadsAbandon = new Hashtable();
      m_WndThreadsAll = new Hashtable();
    }

    public static void AbandonAll()
    {
      // After this both fields point at one table, so every registered thread, and any thread that
      // registers later, is abandoned until FreeAbandons replaces both.
      m_WndThreadsAbandon = m_WndThreadsAll;
    }

    public static void AbandonMessageThread(int threadid)
    {
      Log.Write("Abandon any waiting");
      if (m_WndThreadsAbandon.Contains(threadid))
        Log.Write("Abandon waiting");
      m_WndThreadsAbandon[threadid] = true;

    }
    /// <summary>
    /// Bit flags: 1 runs the wait on a helper thread, 2 calls Application.DoEvents when input wakes
    /// the loop, and 4 ends the wait on elapsed time at such a wake. A missing setting becomes -1,
    /// which has all bits set.
    /// </summary>
    private static int m_MsgWaitMode = -1;
    private static void InitMsgWaitMode()
    {
      // Only a value of zero or more counts as cached, so -1 makes the setting be read again on
      // the next call; int.Parse throws on a non-numeric value.
      if (m_MsgWaitMode >= 0)
        return;
      string msgWaitMode = Classes.AppConfiguration.AppSettings["MsgWaitMode"];
      if (msgWaitMode == null || msgWaitMode == "")
        msgWaitMode = "-1";
      m_MsgWaitMode = int.Parse(msgWaitMode);
    }
    private static int WaitAllNative(WaitHandle[] whs, int timeout)
    {
      IntPtr[] handles = new IntPtr[whs.Length];
      for (int i = 0; i < whs.Length; i++)
        handles[i] = Utils.GetWaitHandle(whs[i]);
      uint ret = WaitForMultipleObjects((uint)handles.Length, handles, true, (uint)timeout);
      // WaitForMultipleObjects returns an index below the count when all handles are signalled, so
      // that case is folded to WAIT_OBJECT_0; timeout, failure and abandoned codes pass through.
      if (ret < (uint)handles.Length)
        return (int)WAIT_OBJECT_0;
      return (int)ret;
    }
    private static int WaitForEventsCtrl(WaitHandle[] whs, int timeout, bool allmode)
    {
      // With no message loop on this thread there is nothing to pump, so the managed or native
      // wait runs directly.
      if (!Application.MessageLoop)
      {
        // No message loop, let system handle events
        // Assume that's main thread without message loop, do it fast
        if (timeout == -1)
        {
          if (allmode)
          {
            return WaitAllNative(whs, timeout);
          }
          return WaitHandle.WaitAny(whs);
        }
        else
        {
          if (allmode)
          {
            return WaitAllNative(whs, timeout);
          }
          // WaitHandle.WaitAny returns 258 on timeout, which is the same value as WAIT_TIMEOUT.
          return WaitHandle.WaitAny(whs, timeout, false);
        }
      }
      uint starttime = 0;
      bool utimeout = timeout != -1;
      if (utimeout)
        starttime = (uint)Environment.TickCount;
      // A timeout of -1 becomes 0xFFFFFFFF here, an infinite wait for the native calls.
      uint uwait = (uint)timeout;

      InitMsgWaitMode();


      int threadid = Utils.GetCurrentThreadId();
      // Registration lets AbandonAll reach this thread.
      m_WndThreadsAll[threadid] = true;
      // event object helps other thread to wake us up
      CEventChecker ev = new CEventChecker();
      ev.whs = whs;
      ev.allmode = allmode;
      ev.timeout = timeout;

      // With bit 1, or in all-mode, the other thread does the managed wait and the loop waits
      // only for its done event.
      WaitHandle[] mwhs = whs;
      // In all-mode, or with bit 1, the helper thread does the managed wait and the loop waits
      // only for ev.done. For example, mode 6 keeps the wait on this thread in any-mode but still
      // pumps messages and checks elapsed time.
      if ((m_MsgWaitMode & 1) > 0 || allmode)
      {
        // We need to run event checking loop on another thread
        ActivationLib.Service.ResourceCounter.CThreadStartInfo ti = new ActivationLib.Service.ResourceCounter.CThreadStartInfo();
        // The thread is interrupted when the caller returns (StopChecker).
        ti.InvokerAlternative = WaitEventAsync;
        ti.InvokerParam = new object[] { ev };
        ActivationLib.Service.ResourceCounter.StartThread(ti);
        mwhs = new WaitHandle[] { ev.done };
      }

      try
      {
      // Main message loop while waiting for an event
      while (true)
      {
        // Abandonment is checked before the event result, so an abandoned thread returns
        // WAIT_ABANDONED even if the helper has already finished.
        if (m_WndThreadsAbandon.Contains(threadid))
        { // message loop abandoned
          // This is not a "normal" exit from function event if it's not timeout
          Log.Write("Waiting abandoned");
          return (int)WAIT_ABANDONED;
        }
        if (ev.isset)
        {
          return ev.res;
        }

        uint rwait;
        if (utimeout)
        {
          // When we wake up, adjust wait time for event wait
          uwait = (uint)Math.Max(0, (int)starttime + timeout - Environment.TickCount);
        }
        rwait = WAIT_FAILED;
        if (allmode && mwhs == whs)
        {
          rwait = MsgWaitForMultipleObjectsEx_All(whs,
            uwait);
        }
        else
        {
          rwait = MsgWaitForMultipleObjectsEx_Any(mwhs, uwait);
        }
        switch (rwait)
        {
          // The alertable wait returns this after running an APC; nothing was signalled, so the
          // loop waits again.
          case WAIT_IO_COMPLETION:
            continue; // spin one more loop for event posting functions
          case WAIT_TIMEOUT:
            return (int)WAIT_TIMEOUT; // Timeout
          case WAIT_FAILED:
            Log.Write("MsgWait failed");
            return (int)rwait;
          // Only index 0 abandoned matches here; other abandoned indexes fall through to the index
          // checks below.
          case WAIT_ABANDONED:
            Log.Write("MsgWait abandoned");
            return (int)rwait; // Abandon
        }
        // An index equal to the array length means input woke the call rather than a handle.
        if ((int)rwait == mwhs.Length)
        {
          // Yield wake situation - input is waiting in the message queue
          try
          {
            if ((m_MsgWaitMode & 2) > 0)
              Application.DoEvents();
            if ((m_MsgWaitMode & 4) > 0)
            {
              if (utimeout)
              {
                uint timeactive = (uint)Environment.TickCount - starttime;
                // With a remaining wait of zero, pending input keeps waking the call with this
                // index instead of WAIT_TIMEOUT, so this check is what ends the wait on time.
                if (timeactive > timeout)
                  return (int)WAIT_TIMEOUT; // Timeout
              }
            }
          }
          catch (Exception e)
          {
            Log.Write(e.ToString());
            // A failed message pump ends the wait with the input-wake index, which is one past the
            // last handle.
            return (int)rwait;
          }
        }
        else
        {
          // The done event: the result is read from ev on the next pass
          if (mwhs != whs)
            continue;
          // Equal to one of wait/abandoned/io object
          return (int)rwait;

        }
      } // spin while waiting
      }
      finally
      {
        // Runs on every exit, including early returns and exceptions, so a helper still blocked in
        // its wait is interrupted.
        StopChecker(ev);
      }

    }
    /// <summary>
    /// Exchanging to 3 tells a helper that has not started to skip its wait; only a helper that
    /// reached state 1 needs the interrupt.
    /// </summary>
    private static void StopChecker(CEventChecker ev)
    {
      // A waiting thread is interrupted so it does not outlive this wait.
      if (Interlocked.Exchange(ref ev.state, 3) == 1)
        ev.thread.Interrupt();
    }
    private static void WaitEventAsync(object[] param)
    {
      CEventChecker ev = param[0] as CEventChecker;
      // The thread is stored before state becomes 1, so StopChecker, which interrupts only after
      // seeing 1, always finds it set.
      ev.thread = Thread.CurrentThread;
      if (Interlocked.CompareExchange(ref ev.state, 1, 0) != 0)
        return;
      bool interrupted = false;
      try
      {
      if (ev.timeout != -1)
      {
        if (ev.allmode)
        {
          if (WaitHandle.WaitAll(ev.whs, ev.timeout, false))
          {
            ev.res = (int)WAIT_OBJECT_0;
            ev.isset = true; // Stop MsgWaitMode loop
          }
        }
        else
        {
          int n = WaitHandle.WaitAny(ev.whs, ev.timeout, false);
          // A timeout returns 258, which is not below the count, so isset stays false and the
          // loop's own timeout ends the wait.
          if (n < ev.whs.Length)
          {
            ev.res = n;
            ev.isset = true; // Stop MsgWaitMode loop
          }
        }
      }
      else
      {
        if (ev.allmode)
        {
          if (WaitHandle.WaitAll(ev.whs))
          {
            ev.res = (int)WAIT_OBJECT_0;
            ev.isset = true; // Stop MsgWaitMode loop
          }
        }
        else
        {
          int n = WaitHandle.WaitAny(ev.whs);
          if (n < ev.whs.Length)
          {
            ev.res = n;
            ev.isset = true; // Stop MsgWaitMode loop
          }
        }
      }
      }
      catch (ThreadInterruptedException)
      {
        // The caller stopped the wait; done is not set because no result was produced.
        interrupted = true;
      }
      finally
      {
        // Stopped after the wait ended: the pending interrupt is taken here.
        if (!interrupted && Interlocked.CompareExchange(ref ev.state, 2, 1) != 1)
        {
          // The CompareExchange fails only when StopChecker set 3 after seeing 1 and sent an
          // interrupt; sleeping absorbs that interrupt here so it cannot hit later code on this
          // thread.
          try
          {
            Thread.Sleep(Timeout.Infinite);
          }
          catch (ThreadInterruptedException)
          {
          }
        }
        else if (ev.isset)
          ev.done.Set();
      }
    }
  }
}
