/*
 * Wraps Win32 event and wait calls made through API and provides waits that keep serving the
 * window message queue on threads running a message loop. WaitForEventsCtrl is the core: off such
 * a thread it does a plain managed wait. Otherwise it loops over MsgWaitForMultipleObjectsEx,
 * optionally hands the handles to a helper thread that reports through a shared CEventChecker, and
 * reacts to queued input according to the MsgWaitMode setting. Each pumping thread is recorded in
 * m_WndThreadsAll; AbandonMessageThread and AbandonAll mark threads whose waits then return
 * WAIT_ABANDONED on their next pass, and FreeAbandons clears both tables.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using System.Collections;
using lanvaria.Classes;
using lanvaria.Service;

namespace lanvaria.Objects.Static
{
	public class ApiEvent
	{
		/// <summary>
		/// Keys are the ids of threads that have entered a pumping wait; entries are removed only
		/// by FreeAbandons.
		/// </summary>
		private static Hashtable m_WndThreadsAll = new Hashtable();

		/// <summary>
		/// Checked at the start of every loop pass. AbandonAll makes this the same table object as
		/// m_WndThreadsAll, so from then on every thread that registers is abandoned too, until
		/// FreeAbandons replaces both.
		/// </summary>
		private static Hashtable m_WndThreadsAbandon = new Hashtable();

		/// <summary>
		/// These match the Win32 wait return codes, which the wait methods pass through as their
		/// results.
		/// </summary>
		public const uint WAIT_ABANDONED = 128;
		public const uint WAIT_OBJECT_0 = 0;
		public const uint WAIT_TIMEOUT = 258;
		public const uint WAIT_FAILED = 0xffffffff;
		public const uint WAIT_IO_COMPLETION = 192;

		private const uint QS_ALLEVENTS = 1215;
		private const uint QS_ALLINPUT = 1279;
		private const uint QS_ALLPOSTMESSAGE = 256;
		private const uint QS_HOTKEY = 128;
		private const uint QS_INPUT = 1031;
		private const uint QS_KEY = 1;
		private const uint QS_MOUSE = 6;
		private const uint QS_MOUSEBUTTON = 4;
		private const uint QS_MOUSEMOVE = 2;
		private const uint QS_PAINT = 32;
		private const uint QS_POSTMESSAGE = 8;
		private const uint QS_RAWINPUT = 1024;
		private const uint QS_SENDMESSAGE = 64;
		private const uint QS_TIMER = 16;

		private const uint MWMO_WAITANY = 0;
		private const uint MWMO_WAITALL = 1;
		private const uint MWMO_ALERTABLE = 2;
		private const uint MWMO_INPUTAVAILABLE = 4;

        /// <summary>
        /// Shared by a pumping wait and its helper thread. state moves through Interlocked: 0
        /// helper not started, 1 helper waiting, 2 helper finished, 3 the waiter has stopped it;
        /// res and isset are written before done is set.
        /// </summary>
        class CEventChecker
        {
            public volatile bool isset = false;
            public WaitHandle[] whs;
            public volatile bool allmode;
            public volatile int timeout;
            public volatile int res = -1;
            public ManualResetEvent done = new ManualResetEvent(false);
            public Thread thread;
            public int state;
        }

        private ApiEvent()
		{
		}

		public static IntPtr CreateEvent(bool initialstate, string name)
		{
			return API.CreateEvent(IntPtr.Zero, true, initialstate, name);
		}

		public static bool SetEvent(IntPtr hEvent)
		{
			return API.SetEvent(hEvent);
		}
		public static bool ResetEvent(IntPtr hEvent)
		{
			return API.ResetEvent(hEvent);
		}
		public static bool CloseHandle(IntPtr hEvent)
		{
			return API.CloseHandle(hEvent);
		}

		/// <summary>
		/// True only for WAIT_OBJECT_0; timeout, abandonment and failure all give false. A timeout
		/// of -1 becomes 0xFFFFFFFF, the Win32 infinite wait.
		/// </summary>
		public static bool WaitForEvent(IntPtr hObject, int timeout)
		{
			uint res = API.WaitForSingleObject(hObject, (uint)timeout);
			return (res == WAIT_OBJECT_0);
		}
		
		/// <summary>
		/// Returns the zero-based index of the signalled handle or a WAIT_ code cast to int, so
		/// WAIT_FAILED comes back as -1.
		/// </summary>
		public static int WaitAny(WaitHandle[] events, int timeout)
		{
			IntPtr[] hhs = new IntPtr[events.Length];
			for (int i = 0; i < events.Length; i++)
			{
				hhs[i] = Utils.GetWaitHandle(events[i]);
			}
			uint res = API.WaitForMultipleObjectsEx((uint)hhs.Length, hhs, false, (uint)timeout, false);
			if (res != WAIT_TIMEOUT)
			{
				return (int)res;
			}
			return (int)WAIT_TIMEOUT;
		}
		
		public static int WaitAny(IntPtr[] handles, int timeout)
		{
			uint res = API.WaitForMultipleObjectsEx((uint)handles.Length, handles, false, (uint)timeout, false);
			if (res != WAIT_TIMEOUT)
			{
				return (int)res;
			}
			return (int)WAIT_TIMEOUT;
		}
		
		public static uint MsgWaitForMultipleObjectsEx_Any(WaitHandle[] events, uint timeout)
		{
			IntPtr[] hhs = new IntPtr[events.Length];
			for (int i = 0; i < events.Length; i++)
			{
				hhs[i] = Utils.GetWaitHandle(events[i]);
			}

			uint QueueMode = QS_ALLEVENTS;
			// With input-available, the call returns for input already queued as well as new
			// input, and alertable mode lets queued APCs run, reported as WAIT_IO_COMPLETION.
			uint WaitMode = MWMO_INPUTAVAILABLE | MWMO_ALERTABLE | MWMO_WAITANY;

			return API.MsgWaitForMultipleObjectsEx((uint)hhs.Length, hhs, timeout, QueueMode, WaitMode);
		}
		
		public static uint MsgWaitForMultipleObjectsEx_All(WaitHandle[] events, uint timeout)
		{
			IntPtr[] hhs = new IntPtr[events.Length];
			for (int i = 0; i < events.Length; i++)
			{
				hhs[i] = Utils.GetWaitHandle(events[i]);
			}
			uint QueueMode = QS_ALLEVENTS;
			uint WaitMode = MWMO_INPUTAVAILABLE | MWMO_ALERTABLE | MWMO_WAITALL;

			return API.MsgWaitForMultipleObjectsEx((uint)hhs.Length, hhs, timeout, QueueMode, WaitMode);
		}
		
		/// <summary>
		/// True only when the single handle was signalled; a timeout, abandonment or failure gives
		/// false.
		/// </summary>
		public static bool WaitForEventCtrl(WaitHandle re, int timeout)
		{
			int res = WaitForEventsCtrl(new WaitHandle[] {re}, timeout, false);
			return (res == 0);
		}

		public static int WaitForEventsCtrlAny(WaitHandle[] whs, int timeout)
		{
			return WaitForEventsCtrl(whs, timeout, false);
		}

		public static int WaitForEventsCtrlAll(WaitHandle[] whs, int timeout)
		{
			return WaitForEventsCtrl(whs, timeout, true);
		}

		public static void FreeAbandons()
		{
			m_WndThreadsAbandon.Clear();
			m_WndThreadsAll.Clear();
			m_WndThreadsAbandon = new Hashtable();
			m_WndThreadsAll = new Hashtable();
		}

		public static void AbandonAll()
		{
			// Aliases the tables instead of copying, so later registrations are also covered.
			m_WndThreadsAbandon = m_WndThreadsAll;
		}
		
		public static void AbandonMessageThread(int threadid)
		{
			LogServer.Log.Write("Abandon any waiting");
			if (m_WndThreadsAbandon.Contains(threadid))
			{
				LogServer.Log.Write("Abandon waiting");
			}
			// Marks the thread even when it is not waiting now, so its next pumping wait returns
			// WAIT_ABANDONED at once.
			m_WndThreadsAbandon[threadid] = true;
		}
		
		/// <summary>
		/// Read from MsgWaitMode. Bit 1 adds the helper thread, bit 2 calls DoEvents on queued
		/// input and bit 4 checks elapsed time on input. A missing setting stores -1, whose bits
		/// are all set, so all three behaviours apply, and the setting is read again on the next
		/// call since the guard needs zero or more.
		/// </summary>
		private static int m_MsgWaitMode = -1;

		private static void InitMsgWaitMode()
		{
			if (m_MsgWaitMode >= 0)
			{
				return;
			}

			string strMode = AppConfiguration.AppSettings["MsgWaitMode"];
			if (strMode == null || strMode == "")
			{
				strMode = "-1";
			}
			// A non-numeric setting makes int.Parse throw out of the wait.
			m_MsgWaitMode = int.Parse(strMode);
		}

		private static int WaitForEventsCtrl(WaitHandle[] whs, int timeout, bool allmode)
        {
            // Without a message loop nothing needs pumping, so a managed wait is used and
            // abandonment is not checked; WaitAny's timeout result is 258, the same as
            // WAIT_TIMEOUT.
            if (!Application.MessageLoop)
            {
                // No message processing is possible
                if (timeout == -1)
                {
                    if (allmode)
                    {
                        if (!WaitHandle.WaitAll(whs))
                        {
                            return (int)WAIT_TIMEOUT;
                        }
                        return 0;
                    }
                    else
                    {
                        return WaitHandle.WaitAny(whs);
                    }
                }
                else
                {
                    if (allmode)
                    {
                        if (!WaitHandle.WaitAll(whs, timeout, false))
                        {
                            return (int)WAIT_TIMEOUT;
                        }
                        return 0;
                    }
                    else
                    {
                        return WaitHandle.WaitAny(whs, timeout, false);
                    }
                }
            }

            // The remaining time is recomputed on each pass: with timeout 5000 and 1200 ms elapsed
            // the next wait gets 3800, clamped at 0 once the time is used up.
            uint tickf = 0;
            bool infinite_timeout = (timeout == -1);
            if (!infinite_timeout)
            {
                tickf = (uint)Environment.TickCount;
            }
            uint utimeout = (uint)timeout;

            InitMsgWaitMode();

            int ThreadId = Utils.GetCurrentThreadId();
            
            m_WndThreadsAll[ThreadId] = true;
            
            CEventChecker checker = new CEventChecker();
            checker.whs = whs;
            checker.allmode = allmode;
            checker.timeout = timeout; 

            // Bit 1 of MsgWaitMode, or all-mode, adds a helper thread doing a plain managed wait; it
            // reports through checker, which the loop polls on every pass, and the loop then waits
            // only for its done event.
            WaitHandle[] mwhs = whs;
            if ((m_MsgWaitMode & 1) > 0 || allmode)
            {
                ResourceCounter.CThreadStartInfo info = new ResourceCounter.CThreadStartInfo();
                info.InvokerAlternative = WaitEventAsync;
                info.InvokerParam = new object[] { checker };
                ResourceCounter.StartThread(info);
                mwhs = new WaitHandle[] { checker.done };
            }

            try
            {
            while (true)
            {
                // Abandonment is checked before the helper result, so it wins when both apply.
                if (m_WndThreadsAbandon.Contains(ThreadId))
                {
                    LogServer.Log.Write("Waiting abandoned");
                    return (int)WAIT_ABANDONED;
                }

                if (checker.isset)
                {
                    return checker.res;
                }

                uint res = WAIT_FAILED;
                if (!infinite_timeout)
                {
                    utimeout = (uint)Math.Max(0, (int)tickf + timeout - Environment.TickCount);
                }

                if (allmode && mwhs == whs)
                {
                    res = MsgWaitForMultipleObjectsEx_All(whs, utimeout);
                }
                else
                {
                    res = MsgWaitForMultipleObjectsEx_Any(mwhs, utimeout);
                }
                switch (res)
                {
                    case WAIT_ABANDONED:
                        LogServer.Log.Write("MsgWait abandoned");
                        return (int)res;

                    // An APC ran during the alertable wait; loop again with the recomputed
                    // timeout.
                    case WAIT_IO_COMPLETION:
                        continue;

                    case WAIT_TIMEOUT:
                        return (int)res;

                    case WAIT_FAILED:
                        LogServer.Log.Write("MsgWait failed");
                        return (int)res;

                    default:
                        // A result equal to the handle count means input arrived in the queue
                        // rather than a handle being signalled; any other value is returned as the
                        // handle index, or with the helper thread read back from checker.
                        if (res != mwhs.Length)
                        {
                            if (mwhs != whs)
                            {
                                continue;
                            }
                            return (int)res;
                        }
                        try
                        {
                            if ((m_MsgWaitMode & 2) > 0)
                            {
                                Application.DoEvents();
                            }
                            if ((m_MsgWaitMode & 4) > 0)
                            {
                                if (!infinite_timeout)
                                {
                                    // Keeps a stream of input from extending the wait: with
                                    // timeout 1000 and 1040 ms elapsed this returns WAIT_TIMEOUT.
                                    uint delta = ((uint)Environment.TickCount - tickf);
                                    if (delta > timeout)
                                    {
                                        return (int)WAIT_TIMEOUT;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogServer.Log.Write(ex.ToString());
                            // If DoEvents throws, the value returned is the input result, equal to
                            // the handle count, for example 1 with a single handle.
                            return (int)res;
                        }
                        // Leaves only the switch; the loop waits again.
                        break;
                }
            }
            }
            finally
            {
                // Runs on every return, so a helper still blocked is interrupted.
                StopChecker(checker);
            }
        }

        /// <summary>
        /// Exchange sets state 3 whatever it held. State 0 means the helper has not started and
        /// will exit at its CompareExchange; state 2 means it already finished; only state 1 needs
        /// an interrupt.
        /// </summary>
        private static void StopChecker(CEventChecker checker)
        {
            // A helper thread still waiting is interrupted so it does not outlive this wait.
            if (Interlocked.Exchange(ref checker.state, 3) == 1)
            {
                checker.thread.Interrupt();
            }
        }

        private static void WaitEventAsync(object[] param)
        {
            CEventChecker checker = param[0] as CEventChecker;
            // Stored before state is claimed, so StopChecker finds it once it sees state 1.
            checker.thread = Thread.CurrentThread;
            // The waiter already stopped it, so no wait starts.
            if (Interlocked.CompareExchange(ref checker.state, 1, 0) != 0)
            {
                return;
            }
            bool interrupted = false;
            try
            {
            if (checker.timeout != -1)
            {
                if (checker.allmode)
                {
                    // On timeout nothing is recorded; isset stays false and done stays unset,
                    // leaving the waiter to time out on its own.
                    if (WaitHandle.WaitAll(checker.whs, checker.timeout, false))
                    {
                        checker.res = 0;
                        checker.isset = true;
                        return;
                    }
                }
                else
                {
                    int xres = WaitHandle.WaitAny(checker.whs, checker.timeout, false);
                    if (xres < checker.whs.Length)
                    {
                        checker.res = xres;
                        checker.isset = true;
                        return;
                    }
                }
            }
            else
            {
                if (checker.allmode)
                {
                    if (WaitHandle.WaitAll(checker.whs))
                    {
                        checker.res = 0;
                        checker.isset = true;
                        return;
                    }
                }
                else
                {
                    int xres = WaitHandle.WaitAny(checker.whs);
                    if (xres < checker.whs.Length)
                    {
                        checker.res = xres;
                        checker.isset = true;
                    }
                }
            }
            }
            catch (ThreadInterruptedException)
            {
                interrupted = true;
            }
            finally
            {
                // If state is no longer 1, the waiter has set 3 and will interrupt this thread;
                // sleeping here absorbs that interrupt rather than letting it land after the
                // method returns. Otherwise done is set only when a result was recorded.
                if (!interrupted && Interlocked.CompareExchange(ref checker.state, 2, 1) != 1)
                {
                    try
                    {
                        Thread.Sleep(Timeout.Infinite);
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                }
                else if (checker.isset)
                {
                    checker.done.Set();
                }
            }
        }
	}
}
