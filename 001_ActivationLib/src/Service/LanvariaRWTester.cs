/*
 * Drives LanvariaRWLock through scripted reader/writer scenarios, each worker on its own thread,
 * and records an interleaving trace. Every worker slot owns four events, indexed 0 to 3: start,
 * acquired, step and finish. The controlling thread sets start and step through Start and Finish,
 * and reads acquired and finish to assert who holds the lock or has exited. RWFunc, the worker
 * body, waits on start and then takes the lock. It sets acquired and moves one phase forward each
 * time step is set. Its finally block always sets finish. The shared mres array, the lock instance
 * and the inside and upgrade flags are reused by whichever scenario ran last, so scenarios must
 * run one at a time.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ActivationLib.Windows;
using ActivationLib.Objects;

namespace ActivationLib.Service
{
	/// <summary>
	/// Test harness for LanvariaRWLock. Each scenario starts one worker thread per slot and drives
	/// it step by step through four events per slot, then checks which workers hold the lock or
	/// have exited.
	/// </summary>
	internal class LanvariaRWTester
	{
		/// <summary>
		/// Nothing in this class sets this event, so every wait on it in Pause runs to its full
		/// timeout and serves as a plain sleep.
		/// </summary>
		private ManualResetEvent m_StopEvent = new ManualResetEvent(false);
		/// <summary>
		/// Per-slot events for the current scenario: [0] start (controller sets), [1] acquired
		/// (worker sets), [2] step (controller sets, worker resets), [3] finish (worker sets). Each
		/// scenario replaces the array, and AfterTest disposes it.
		/// </summary>
		private ManualResetEvent[][] mres;

		/// <summary>
		/// The single lock instance shared by every worker thread of every scenario.
		/// </summary>
		LanvariaRWLock m_RW = new LanvariaRWLock();
		/// <summary>
		/// Accumulated trace text, appended by Print and cleared by ClearOutput, always under
		/// slock.
		/// </summary>
		private string s = "";
		/// <summary>
		/// Collects scenario failure reports for RWFuncStart to print at the end. RWFuncStart
		/// creates it, so scenarios that append to it need RWFuncStart to have run first.
		/// </summary>
		private StringBuilder sb;
		private object slock = new object();
		/// <summary>
		/// When true, a worker that passes its first step takes the lock a second time, releases
		/// it, and then waits for one more step. Test7 uses this to exercise nested acquisition.
		/// </summary>
		private volatile bool inside;
		/// <summary>
		/// When true, a worker that passes its first step upgrades to writer, and later downgrades.
		/// Test8 raises it only around Finish(0), so that only worker 0 takes this path.
		/// </summary>
		private volatile bool upgrade;

		/// <summary>
		/// Clears the trace and then runs RWFuncStart on a thread started through ResourceCounter,
		/// so the scenario never blocks the caller.
		/// </summary>
		private void Start()
		{
			ClearOutput();
			ResourceCounter.CThreadStartInfo tsi = new ResourceCounter.CThreadStartInfo();
			tsi.InvokerAlternative = new CommonHandler(this.RWFuncStart);
			ResourceCounter.StartThread(tsi);
		}

		/// <summary>
		/// Runs the chosen scenario and then AfterTest. It then prints everything collected in sb,
		/// including any exception AfterTest throws when workers have not all finished.
		/// </summary>
		private void RWFuncStart(object[] param)
		{
			sb = new StringBuilder();
			try
			{
				Test8();
				AfterTest();
			}
			catch (Exception ex)
			{
				sb.Append(ex.ToString() + "\r\n\r\n");
			}
			Print(sb.ToString());

		}

		/// <summary>
		/// Readers 0 and 1 hold the lock. Writer 2 then queues, followed by readers 3 to 5. The
		/// checks expect the later readers to stay out behind the waiting writer until it has had
		/// its turn, and expect the writer to enter only after both earlier readers release.
		/// </summary>
		private void Test1()
		{
			string title = "";
			try
			{
				title = "Test1";
				Print(title + ": R,R,W,R,R,R\r\n");
				int Count = 6;
				// Builds four events per slot. The worker parameter array passes them in the order
				// RWFunc unpacks them: index, writer flag, timeout, start, acquired, step, finish.
				mres = new ManualResetEvent[Count][];
				for (int i = 0; i < mres.Length; i++)
				{
					mres[i] = new ManualResetEvent[4];
					for (int j = 0; j < mres[i].Length; j++)
						mres[i][j] = ResourceCounter.CreateEvent(false);
				}

				bool[] writers = new bool[Count];
				for (int i = 0; i < Count; i++)
					writers[i] = false;
				writers[2] = true;

				int[] timeouts = new int[Count];
				for (int i = 0; i < Count; i++)
					timeouts[i] = 10000;

				for (int i = 0; i < Count; i++)
				{
					ResourceCounter.CThreadStartInfo tsi = new ResourceCounter.CThreadStartInfo();
					tsi.InvokerAlternative = new CommonHandler(this.RWFunc);
					tsi.InvokerParam = new object[] { i, writers[i], timeouts[i], mres[i][0], mres[i][1], mres[i][2], mres[i][3] };
					ResourceCounter.StartThread(tsi);
				}

				// Guards against stale events: slot 0 must not report acquired before it has even
				// been started.
				if (CheckIsAcquired(0)) throw new Exception("Евенты косые");
				Start(0); if (!WaitStart(0, 200)) throw new Exception("Error - читатель 0 не зашел");
				Start(1); if (!WaitStart(1, 200)) throw new Exception("Error - читатель 1 не зашел");

				// The 10 ms gaps give each thread time to reach the lock, so the queue order
				// matches the slot order.
				Start(2); Pause(10);
				Start(3); Pause(10);
				Start(4); Pause(10);
				Start(5); Pause();

				// проверяем

				if (CheckIsAcquired(2)) throw new Exception("Error - писатель 2 зашел");
				if (CheckIsAcquired(3)) throw new Exception("Error - читатель 3 зашел");
				if (CheckIsAcquired(4)) throw new Exception("Error - читатель 4 зашел");
				if (CheckIsAcquired(5)) throw new Exception("Error - читатель 5 зашел");

				// Releasing only one of the two readers must not let the writer in, because reader
				// 1 still holds the lock.
				Finish(0);
				Pause();

				if (CheckIsAcquired(2)) throw new Exception("Error - писатель 2 зашел");
				if (CheckIsAcquired(3)) throw new Exception("Error - читатель 3 зашел");
				if (CheckIsAcquired(4)) throw new Exception("Error - читатель 4 зашел");
				if (CheckIsAcquired(5)) throw new Exception("Error - читатель 5 зашел");

				Finish(1);
				Pause();

				if (!CheckIsAcquired(2)) throw new Exception("Error - писатель 2 не зашел");
				if (CheckIsAcquired(3)) throw new Exception("Error - читатель 3 зашел");
				if (CheckIsAcquired(4)) throw new Exception("Error - читатель 4 зашел");
				if (CheckIsAcquired(5)) throw new Exception("Error - читатель 5 зашел");

				// Once the writer releases, all three queued readers are expected to enter
				// together.
				Finish(2);
				Pause();

				if (!CheckIsAcquired(3)) throw new Exception("Error - читатель 3 не зашел");
				if (!CheckIsAcquired(4)) throw new Exception("Error - читатель 4 не зашел");
				if (!CheckIsAcquired(5)) throw new Exception("Error - читатель 5 не зашел");

				Finish(3); Finish(4); Finish(5);

				// Every worker must have set its finish event within 100 ms each, which shows that
				// no thread is still blocked in the lock.
				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(String.Format("\r\n{0} success\r\n", title));
			}
			catch (Exception ex)
			{
				Print(String.Format("\r\n{0} error\r\n{1}\r\n", title, ex.ToString()));
			}
		}

		/// <summary>
		/// Sequence W,R,R,W,W,R,W,R,R. The checks expect admission in queue order: readers 1 and 2
		/// enter together, each writer enters alone, and readers 7 and 8 enter together at the end.
		/// </summary>
		private void Test2()
		{
			string title = "";
			try
			{
				title = "Test2";
				Print(title + ": W,R,R,W,W,R,W,R,R\r\n");
				int Count = 9;
				mres = new ManualResetEvent[Count][];
				for (int i = 0; i < mres.Length; i++)
				{
					mres[i] = new ManualResetEvent[4];
					for (int j = 0; j < mres[i].Length; j++)
						mres[i][j] = ResourceCounter.CreateEvent(false);
				}

				bool[] writers = new bool[Count];
				for (int i = 0; i < Count; i++)
					writers[i] = false;
				writers[0] = true; writers[3] = true; writers[4] = true; writers[6] = true;

				int[] timeouts = new int[Count];
				for (int i = 0; i < Count; i++)
					timeouts[i] = 10000;

				for (int i = 0; i < Count; i++)
				{
					ResourceCounter.CThreadStartInfo tsi = new ResourceCounter.CThreadStartInfo();
					tsi.InvokerAlternative = new CommonHandler(this.RWFunc);
					tsi.InvokerParam = new object[] { i, writers[i], timeouts[i], mres[i][0], mres[i][1], mres[i][2], mres[i][3] };
					ResourceCounter.StartThread(tsi);
				}

				if (CheckIsAcquired(0)) throw new Exception("Евенты косые");
				Start(0); if (!WaitStart(0, 200)) throw new Exception("Error - писатель 0 не зашел");
				Start(1); Pause(10);
				Start(2); Pause(10);
				Start(3); Pause(10);
				Start(4); Pause(10);
				Start(5); Pause(10);
				Start(6); Pause(10);
				Start(7); Pause(10);
				Start(8); Pause(10);
				Pause();

				// проверяем

				e_CheckWhoIsNotAcquiredOf(0);
				e_CheckWhoIsAcquiredFrom(1);
				Finish(0);
				Pause();
				e_CheckWhoIsNotAcquiredOf(1, 2);
				e_CheckWhoIsAcquiredFrom(3);
				// Releasing reader 1 alone must keep writer 3 out while reader 2 still holds the
				// lock.
				Finish(1);
				Pause();
				e_CheckWhoIsNotAcquiredOf(1, 2);
				e_CheckWhoIsAcquiredFrom(3);
				Finish(2);
				Pause();
				e_CheckWhoIsNotAcquiredOf(3);
				e_CheckWhoIsAcquiredFrom(4);
				Finish(3);
				Pause();
				e_CheckWhoIsNotAcquiredOf(4);
				e_CheckWhoIsAcquiredFrom(5);
				Finish(4);
				Pause();
				e_CheckWhoIsNotAcquiredOf(5);
				e_CheckWhoIsAcquiredFrom(6);
				Finish(5);
				Pause();
				e_CheckWhoIsNotAcquiredOf(6);
				e_CheckWhoIsAcquiredFrom(7);
				Finish(6);
				Pause();
				e_CheckWhoIsNotAcquiredOf(7, 8);
				Finish(7);
				Finish(8);

				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(String.Format("\r\n{0} success\r\n", title));
			}
			catch (Exception ex)
			{
				sb.Append(title + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Same queue as Test2, but writer 6 has a 150 ms timeout and must give up while still
		/// waiting.
		/// </summary>
		private void Test3()
		{
			string title = "";
			try
			{
				title = "Test3";
				Print(title + ": W,R,R,W,W,R,Wx,R,R\r\n");
				int Count = 9;
				mres = new ManualResetEvent[Count][];
				for (int i = 0; i < mres.Length; i++)
				{
					mres[i] = new ManualResetEvent[4];
					for (int j = 0; j < mres[i].Length; j++)
						mres[i][j] = ResourceCounter.CreateEvent(false);
				}

				bool[] writers = new bool[Count];
				for (int i = 0; i < Count; i++)
					writers[i] = false;
				writers[0] = true; writers[3] = true; writers[4] = true; writers[6] = true;

				int[] timeouts = new int[Count];
				for (int i = 0; i < Count; i++)
					timeouts[i] = 10000;
				// Elapsed time after Start(6): three 10 ms gaps and a 20 ms Pause make 50 ms, four
				// more 20 ms pauses make 130 ms, and Pause(30) makes 160 ms. That is past the 150
				// ms limit before writer 6 is checked.
				timeouts[6] = 150;

				for (int i = 0; i < Count; i++)
				{
					ResourceCounter.CThreadStartInfo tsi = new ResourceCounter.CThreadStartInfo();
					tsi.InvokerAlternative = new CommonHandler(this.RWFunc);
					tsi.InvokerParam = new object[] { i, writers[i], timeouts[i], mres[i][0], mres[i][1], mres[i][2], mres[i][3] };
					ResourceCounter.StartThread(tsi);
				}

				if (CheckIsAcquired(0)) throw new Exception("Евенты косые");
				Start(0); if (!WaitStart(0, 200)) throw new Exception("Error - писатель 0 не зашел");
				Start(1); Pause(10);
				Start(2); Pause(10);
				Start(3); Pause(10);
				Start(4); Pause(10);
				Start(5); Pause(10);
				Start(6); Pause(10);
				Start(7); Pause(10);
				Start(8); Pause(10);
				Pause();

				// проверяем

				e_CheckWhoIsNotAcquiredOf(0);
				e_CheckWhoIsAcquiredFrom(1);
				Finish(0);
				Pause();
				e_CheckWhoIsNotAcquiredOf(1, 2);
				e_CheckWhoIsAcquiredFrom(3);
				Finish(1);
				Pause();
				e_CheckWhoIsNotAcquiredOf(1, 2);
				e_CheckWhoIsAcquiredFrom(3);
				Finish(2);
				Pause();
				e_CheckWhoIsNotAcquiredOf(3);
				e_CheckWhoIsAcquiredFrom(4);
				Finish(3);
				Pause();
				e_CheckWhoIsNotAcquiredOf(4);
				e_CheckWhoIsAcquiredFrom(5);
				Pause(30);
				// Asserts that writer 6 has finished. This passes only if its timed-out acquire
				// ended the worker through the catch path rather than by setting acquired.
				e_CheckWhoIsNotFinishedOf(6);
				Finish(4);
				Pause();
				// With writer 6 gone, reader 5 and the readers 7 and 8 queued behind it are
				// expected to enter together.
				e_CheckWhoIsNotAcquiredOf(5, 7, 8);
				Finish(5);
				Finish(7);
				Finish(8);

				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(String.Format("\r\n{0} success\r\n", title));
			}
			catch (Exception ex)
			{
				sb.Append(title + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Writer 4, reader 5 and writer 6 have timeouts of roughly 100 ms. All three are expected
		/// to give up while writer 0 still holds the lock.
		/// </summary>
		private void Test4()
		{
			string title = "";
			try
			{
				title = "Test4";
				Print(title + ": W,R,R,R,Wx,Rx,Wx,R,R\r\n");
				int Count = 9;
				mres = new ManualResetEvent[Count][];
				for (int i = 0; i < mres.Length; i++)
				{
					mres[i] = new ManualResetEvent[4];
					for (int j = 0; j < mres[i].Length; j++)
						mres[i][j] = ResourceCounter.CreateEvent(false);
				}

				bool[] writers = new bool[Count];
				for (int i = 0; i < Count; i++)
					writers[i] = false;
				writers[0] = true; writers[4] = true; writers[6] = true;

				int[] timeouts = new int[Count];
				for (int i = 0; i < Count; i++)
					timeouts[i] = 10000;
				// From Start(4), the gaps come to 50 ms and Pause adds 20 ms, giving 70 ms.
				// Pause(100) brings this to 170 ms, beyond the 110 ms and 100 ms limits, so slots
				// 4 to 6 must have exited by the check.
				timeouts[4] = 110;
				timeouts[5] = 100;
				timeouts[6] = 110;

				for (int i = 0; i < Count; i++)
				{
					ResourceCounter.CThreadStartInfo tsi = new ResourceCounter.CThreadStartInfo();
					tsi.InvokerAlternative = new CommonHandler(this.RWFunc);
					tsi.InvokerParam = new object[] { i, writers[i], timeouts[i], mres[i][0], mres[i][1], mres[i][2], mres[i][3] };
					ResourceCounter.StartThread(tsi);
				}

				if (CheckIsAcquired(0)) throw new Exception("Евенты косые");
				Start(0); if (!WaitStart(0, 200)) throw new Exception("Error - писатель 0 не зашел");
				Start(1); Pause(10);
				Start(2); Pause(10);
				Start(3); Pause(10);
				Start(4); Pause(10);
				Start(5); Pause(10);
				Start(6); Pause(10);
				Start(7); Pause(10);
				Start(8); Pause(10);
				Pause();

				// проверяем

				e_CheckWhoIsNotAcquiredOf(0);
				e_CheckWhoIsAcquiredFrom(1);
				Pause(100);
				// Asserts that slots 4, 5 and 6 have finished. The next line asserts that none
				// from 4 upward hold the lock.
				e_CheckWhoIsNotFinishedOf(4, 5, 6);
				e_CheckWhoIsAcquiredFrom(4);
				Finish(0);
				Pause();
				// After the timed-out entries leave the queue, all remaining readers enter
				// together when writer 0 releases.
				e_CheckWhoIsNotAcquiredOf(1, 2, 3, 7, 8);
				Finish(1);
				Finish(2);
				Finish(3);
				Finish(7);
				Finish(8);

				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(String.Format("\r\n{0} success\r\n", title));
			}
			catch (Exception ex)
			{
				sb.Append(title + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Like Test4, except that writer 4 keeps the long timeout. The checks expect only reader 5
		/// and writer 6 to time out, while writer 4 still blocks readers 7 and 8.
		/// </summary>
		private void Test5()
		{
			string title = "";
			try
			{
				title = "Test5";
				Print(": W,R,R,R,W,Rx,Wx,R,R\r\n");
				int Count = 9;
				mres = new ManualResetEvent[Count][];
				for (int i = 0; i < mres.Length; i++)
				{
					mres[i] = new ManualResetEvent[4];
					for (int j = 0; j < mres[i].Length; j++)
						mres[i][j] = ResourceCounter.CreateEvent(false);
				}

				bool[] writers = new bool[Count];
				for (int i = 0; i < Count; i++)
					writers[i] = false;
				writers[0] = true; writers[4] = true; writers[6] = true;

				int[] timeouts = new int[Count];
				for (int i = 0; i < Count; i++)
					timeouts[i] = 10000;
				timeouts[5] = 100;
				timeouts[6] = 110;

				for (int i = 0; i < Count; i++)
				{
					ResourceCounter.CThreadStartInfo tsi = new ResourceCounter.CThreadStartInfo();
					tsi.InvokerAlternative = new CommonHandler(this.RWFunc);
					tsi.InvokerParam = new object[] { i, writers[i], timeouts[i], mres[i][0], mres[i][1], mres[i][2], mres[i][3] };
					ResourceCounter.StartThread(tsi);
				}

				if (CheckIsAcquired(0)) throw new Exception("Евенты косые");
				Start(0); if (!WaitStart(0, 200)) throw new Exception("Error - писатель 0 не зашел");
				Start(1); Pause(10);
				Start(2); Pause(10);
				Start(3); Pause(10);
				Start(4); Pause(10);
				Start(5); Pause(10);
				Start(6); Pause(10);
				Start(7); Pause(10);
				Start(8); Pause(10);
				Pause();

				// проверяем

				e_CheckWhoIsNotAcquiredOf(0);
				e_CheckWhoIsAcquiredFrom(1);
				Pause(100);
				e_CheckWhoIsNotFinishedOf(5, 6);
				e_CheckWhoIsAcquiredFrom(4);
				Finish(0);
				Pause();
				// Readers 1 to 3 are in and writer 4 still waits. The next three rounds release
				// them one by one and confirm that writer 4 stays out until the last reader
				// leaves.
				e_CheckWhoIsNotAcquiredOf(1, 2, 3);
				e_CheckWhoIsAcquiredFrom(4);
				Finish(1);
				Pause();
				e_CheckWhoIsAcquiredFrom(4);
				Finish(2);
				Pause();
				e_CheckWhoIsAcquiredFrom(4);
				Finish(3);
				Pause();
				e_CheckWhoIsNotAcquiredOf(4);
				e_CheckWhoIsAcquiredFrom(5);
				Finish(4);
				Pause();
				// Readers 7 and 8, queued behind the timed-out writer 6, enter once writer 4
				// releases.
				e_CheckWhoIsNotAcquiredOf(7, 8);
				Finish(7);
				Finish(8);

				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(String.Format("\r\n{0} success\r\n", title));
			}
			catch (Exception ex)
			{
				sb.Append(title + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Reader 0 holds the lock while writer 1, with a 100 ms timeout, waits. Readers 2 to 4
		/// queue behind writer 1, and writer 5 queues after them.
		/// </summary>
		private void Test6()
		{
			string title = "";
			try
			{
				title = "Test6";
				Print(title + ": R,Wx,R,R,R,W\r\n");
				int Count = 6;
				mres = new ManualResetEvent[Count][];
				for (int i = 0; i < mres.Length; i++)
				{
					mres[i] = new ManualResetEvent[4];
					for (int j = 0; j < mres[i].Length; j++)
						mres[i][j] = ResourceCounter.CreateEvent(false);
				}

				bool[] writers = new bool[Count];
				for (int i = 0; i < Count; i++)
					writers[i] = false;
				writers[1] = true; writers[5] = true;

				int[] timeouts = new int[Count];
				for (int i = 0; i < Count; i++)
					timeouts[i] = 10000;
				timeouts[1] = 100;

				for (int i = 0; i < Count; i++)
				{
					ResourceCounter.CThreadStartInfo tsi = new ResourceCounter.CThreadStartInfo();
					tsi.InvokerAlternative = new CommonHandler(this.RWFunc);
					tsi.InvokerParam = new object[] { i, writers[i], timeouts[i], mres[i][0], mres[i][1], mres[i][2], mres[i][3] };
					ResourceCounter.StartThread(tsi);
				}

				if (CheckIsAcquired(0)) throw new Exception("Евенты косые");
				Start(0); if (!WaitStart(0, 200)) throw new Exception("Error - писатель 0 не зашел");
				for (int i = 1; i < mres.Length; i++) { Start(i); Pause(10); }
				Pause();

				// проверяем

				e_CheckWhoIsNotAcquiredOfT(0);
				e_CheckWhoIsAcquiredFrom(1);
				// The test waits up to 100 ms for writer 1 to time out. It then waits up to 100 ms
				// each for readers 2 to 4, which are expected to enter once the waiting writer is
				// gone.
				e_CheckWhoIsNotFinishedOfT(100, 1);
				e_CheckWhoIsNotAcquiredOfT(100, 2, 3, 4);
				e_CheckWhoIsAcquiredFrom(5);
				Finish(0);
				Pause();

				e_CheckWhoIsAcquiredFrom(5);
				Finish(2);
				Pause();

				e_CheckWhoIsAcquiredFrom(5);
				Finish(3);
				Pause();

				e_CheckWhoIsAcquiredFrom(5);
				// Asserts that writer 5 has not exited. It must still be waiting with its 10 s
				// timeout.
				e_CheckWhoIsFinishedOf(5);
				Finish(4);
				// After the last reader releases, writer 5 must acquire within 100 ms. It must
				// also still be running, since it has not yet been given its final step.
				e_CheckWhoIsNotAcquiredOfT(100, 5);
				e_CheckWhoIsFinishedOf(5);
				Finish(5);
				Pause();

				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(String.Format("\r\n{0} success\r\n", title));
			}
			catch (Exception ex)
			{
				sb.Append(title + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Exercises nested acquisition: with inside set, each worker's first Finish triggers a
		/// second acquire and release inside its held lock, and a second Finish makes it release
		/// fully. Each slot therefore receives two Finish calls.
		/// </summary>
		private void Test7()
		{
			string title = "";

			inside = true;
			try
			{
				title = "Test7";
				Print(title + ": R,W,R2,R3,W,R\r\n");
				int Count = 4;
				mres = new ManualResetEvent[Count][];
				for (int i = 0; i < mres.Length; i++)
				{
					mres[i] = new ManualResetEvent[4];
					for (int j = 0; j < mres[i].Length; j++)
						mres[i][j] = ResourceCounter.CreateEvent(false);
				}

				bool[] writers = new bool[Count];
				for (int i = 0; i < Count; i++)
					writers[i] = false;
				writers[1] = true; writers[2] = true;

				int[] timeouts = new int[Count];
				for (int i = 0; i < Count; i++)
					timeouts[i] = 10000;

				for (int i = 0; i < Count; i++)
				{
					ResourceCounter.CThreadStartInfo tsi = new ResourceCounter.CThreadStartInfo();
					tsi.InvokerAlternative = new CommonHandler(this.RWFunc);
					tsi.InvokerParam = new object[] { i, writers[i], timeouts[i], mres[i][0], mres[i][1], mres[i][2], mres[i][3] };
					ResourceCounter.StartThread(tsi);
				}

				if (CheckIsAcquired(0)) throw new Exception("Евенты косые");
				Start(0); if (!WaitStart(0, 200)) throw new Exception("Error - писатель 0 не зашел");
				for (int i = 1; i < mres.Length; i++) { Start(i); Pause(10); }
				Pause();

				// проверяем

				e_CheckWhoIsNotAcquiredOfT(100, 0);
				e_CheckWhoIsAcquiredFrom(1);
				Finish(0);
				Pause();
				// After the first Finish(0), reader 0 has done its nested enter and exit but still
				// holds the outer lock. Writer 1 must therefore still be out.
				e_CheckWhoIsAcquiredFrom(1);
				Finish(0);
				Pause();
				e_CheckWhoIsNotAcquiredOfT(100, 1);
				e_CheckWhoIsAcquiredFrom(2);
				Finish(1);
				Pause();
				e_CheckWhoIsAcquiredFrom(2);
				Finish(1);
				Pause();
				e_CheckWhoIsNotAcquiredOfT(100, 2);
				e_CheckWhoIsAcquiredFrom(3);
				Finish(2);
				Pause();
				e_CheckWhoIsAcquiredFrom(3);
				e_CheckWhoIsFinishedOf(3);
				Finish(2);
				Pause();
				// The second Finish(3) is sent after a pause because the worker must first consume
				// and reset the previous step before waiting on it again.
				Finish(3); Pause(); Finish(3);

				// Cleared before the final wait so that later scenarios run workers without nested
				// acquisition.
				inside = false;

				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(String.Format("\r\n{0} success\r\n", title));
			}
			catch (Exception ex)
			{
				sb.Append(title + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Readers 0 and 1 hold the lock. Reader 0 then upgrades to writer, which should wait for
		/// reader 1 to leave. After the downgrade, newly started readers 2 and 3 share the lock
		/// with it, and writer 4 waits.
		/// </summary>
		private void Test8()
		{
			string title = "";

			try
			{
				title = "Test8";
				Print(title + ": R0,R1,R0->W,R2,R3,W4,R5\r\n");
				int Count = 6;
				mres = new ManualResetEvent[Count][];
				for (int i = 0; i < mres.Length; i++)
				{
					mres[i] = new ManualResetEvent[4];
					for (int j = 0; j < mres[i].Length; j++)
						mres[i][j] = ResourceCounter.CreateEvent(false);
				}

				bool[] writers = new bool[Count];
				for (int i = 0; i < Count; i++)
					writers[i] = false;
				writers[4] = true;

				int[] timeouts = new int[Count];
				for (int i = 0; i < Count; i++)
					timeouts[i] = 10000;

				for (int i = 0; i < Count; i++)
				{
					ResourceCounter.CThreadStartInfo tsi = new ResourceCounter.CThreadStartInfo();
					tsi.InvokerAlternative = new CommonHandler(this.RWFunc);
					tsi.InvokerParam = new object[] { i, writers[i], timeouts[i], mres[i][0], mres[i][1], mres[i][2], mres[i][3] };
					ResourceCounter.StartThread(tsi);
				}

				if (CheckIsAcquired(0)) throw new Exception("Евенты косые");
				Start(0); if (!WaitStart(0, 200)) throw new Exception("Error - 0 не зашел");
				Start(1);
				Pause();

				// проверяем

				e_CheckWhoIsNotAcquiredOfT(100, 0, 1);
				e_CheckWhoIsAcquiredFrom(2);

				// The 20 ms Pause gives worker 0 time to read upgrade as true. Resetting the flag
				// afterwards keeps workers that pass their step later from taking the upgrade
				// path.
				upgrade = true;
				Finish(0);
				Pause();
				upgrade = false;

				e_CheckWhoIsAcquiredFrom(2);

				for (int i = 2; i < mres.Length; i++) { Start(i); Pause(10); }
				Pause();
				// When reader 1 releases, the pending upgrade can complete. The following checks
				// expect worker 1 to have finished, worker 0 still running, and no slot from 2
				// upward holding the lock while worker 0 is a writer.
				Finish(1);
				Pause();

				e_CheckWhoIsAcquiredFrom(2);
				e_CheckWhoIsNotFinishedOf(1);
				e_CheckWhoIsFinishedOf(0);
				// This Finish moves worker 0 past its post-upgrade wait into the downgrade.
				// Readers 2 and 3 are then expected to enter alongside it.
				Finish(0);
				Pause();
				e_CheckWhoIsNotAcquiredOf(2, 3);
				e_CheckWhoIsAcquiredFrom(4);
				Finish(2);
				Pause();
				e_CheckWhoIsAcquiredFrom(4);
				// The third Finish(0) lets worker 0 pass the wait after its downgrade and release
				// its read lock.
				Finish(0);
				Pause();
				e_CheckWhoIsAcquiredFrom(4);
				// Writer 4 is expected to enter only after all readers, 0, 2 and 3, have released.
				Finish(3);
				Pause();
				e_CheckWhoIsAcquiredFrom(5);
				e_CheckWhoIsNotAcquiredOf(4);
				Finish(4);
				Pause();
				e_CheckWhoIsNotAcquiredOf(5);
				Finish(5);

				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(String.Format("\r\n{0} success\r\n", title));
			}
			catch (Exception ex)
			{
				sb.Append(title + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Stress scenario on 64 slots. About one in five slots is a writer and about one in five
		/// has a 500 ms timeout. Threads are randomly aborted and slots randomly released, then
		/// every remaining slot is released and all workers must finish.
		/// </summary>
		private void Test9()
		{
			string title = "";

			try
			{
				title = "Test9";
				Print(title + ": Aborts\r\n");
				Random rnd = new Random();

				// 64 is the most handles WaitHandle.WaitAll accepts, and AfterTest waits on every
				// finish event at once.
				int Count = 64;
				mres = new ManualResetEvent[Count][];
				for (int i = 0; i < mres.Length; i++)
				{
					mres[i] = new ManualResetEvent[4];
					for (int j = 0; j < mres[i].Length; j++)
						mres[i][j] = ResourceCounter.CreateEvent(false);
				}

				bool[] writers = new bool[Count];
				for (int i = 0; i < Count; i++)
					writers[i] = rnd.Next(5) == 0 ? true : false;

				int[] timeouts = new int[Count];
				for (int i = 0; i < Count; i++)
					timeouts[i] = rnd.Next(5) == 0 ? 500 : 10000;

				Thread[] ths = new Thread[Count];
				for (int i = 0; i < Count; i++)
				{
					ResourceCounter.CThreadStartInfo tsi = new ResourceCounter.CThreadStartInfo();
					tsi.InvokerAlternative = new CommonHandler(this.RWFunc);
					tsi.InvokerParam = new object[] { i, writers[i], timeouts[i], mres[i][0], mres[i][1], mres[i][2], mres[i][3] };
					ths[i] = ResourceCounter.StartThread(tsi);
				}

				if (CheckIsAcquired(0)) throw new Exception("Евенты косые");

				int F = 0;
				for (int i = 0; i < mres.Length; i++)
				{
					Start(i);
					if (rnd.Next(5) == 0)
						ths[Math.Max(0, i - rnd.Next(3))].Abort();
					// F is the next slot to release and always stays below i. In case 2 up to
					// eight slots are released in order, capped at the slot count, so F can catch
					// up to and pass the started slots.
					if (F < i)
						switch (rnd.Next(10))
						{
							default:
								break;
							case 1:
								Finish(F++);
								break;
							case 2:
								for (int k = 0; k < 8 && F < mres.Length; k++)
									Finish(F++);
								break;
						}
					Pause(10);
				}
				Pause();
				// Setting step on an already released slot leaves it set, so releasing every slot
				// again is harmless.
				for (int i = 0; i < mres.Length; i++)
					Finish(i);

				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(String.Format("\r\n{0} success\r\n", title));
			}
			catch (Exception ex)
			{
				sb.Append(title + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Stress scenario in which each slot, right after its start, is either aborted after 2 ms
		/// or released at once, with even odds.
		/// </summary>
		private void Test10()
		{
			string title = "";

			try
			{
				title = "Test10";
				Print(title + ": Aborts\r\n");
				Random rnd = new Random();

				int Count = 64;
				mres = new ManualResetEvent[Count][];
				for (int i = 0; i < mres.Length; i++)
				{
					mres[i] = new ManualResetEvent[4];
					for (int j = 0; j < mres[i].Length; j++)
						mres[i][j] = ResourceCounter.CreateEvent(false);
				}

				bool[] writers = new bool[Count];
				for (int i = 0; i < Count; i++)
					writers[i] = rnd.Next(5) == 0 ? true : false;

				int[] timeouts = new int[Count];
				for (int i = 0; i < Count; i++)
					timeouts[i] = rnd.Next(5) == 0 ? 500 : 10000;

				Thread[] ths = new Thread[Count];
				for (int i = 0; i < Count; i++)
				{
					ResourceCounter.CThreadStartInfo tsi = new ResourceCounter.CThreadStartInfo();
					tsi.InvokerAlternative = new CommonHandler(this.RWFunc);
					tsi.InvokerParam = new object[] { i, writers[i], timeouts[i], mres[i][0], mres[i][1], mres[i][2], mres[i][3] };
					ths[i] = ResourceCounter.StartThread(tsi);
				}

				if (CheckIsAcquired(0)) throw new Exception("Евенты косые");

				for (int i = 0; i < mres.Length; i++)
				{
					Start(i);
					switch (rnd.Next(2))
					{
						case 0:
							Pause(2);
							ths[i].Abort();
							break;
						default:
						case 1:
							Finish(i);
							break;
					}
					Pause(2);
				}
				Pause();
				for (int i = 0; i < mres.Length; i++)
					Finish(i);

				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(String.Format("\r\n{0} success\r\n", title));
			}
			catch (Exception ex)
			{
				sb.Append(title + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Waits up to 500 ms for all finish events together, then 100 ms more so the final Print
		/// calls complete, and then disposes every event. A scenario that leaves any worker blocked
		/// throws here before disposal.
		/// </summary>
		private void AfterTest()
		{
			WaitHandle[] evts = new WaitHandle[mres.Length];
			for (int i = 0; i < evts.Length; i++)
				evts[i] = mres[i][3];
			if (!WaitHandle.WaitAll(evts, 500))
				throw new Exception("Not Finished!");
			Pause(100);

			Print("\r\n\r\n");

			for (int i = 0; i < mres.Length; i++)
				for (int j = 0; j < mres[i].Length; j++)
					if (mres[i][j] != null)
						ResourceCounter.DisposeEvent(ref mres[i][j]);
		}

		private void Pause() { m_StopEvent.WaitOne(20); }
		private void Pause(int timeout) { m_StopEvent.WaitOne(timeout); }
		/// <summary>
		/// Checks with a zero timeout whether a slot has set its acquired event, without blocking.
		/// </summary>
		private bool CheckIsAcquired(int i) { return mres[i][1].WaitOne(0); }
		/// <summary>
		/// Returns the first slot at or after idx whose acquired event is set, or -1 when none is
		/// set.
		/// </summary>
		private int CheckWhoIsAcquiredFrom(int idx)
		{
			for (int i = idx; i < mres.Length; i++)
				if (mres[i][1].WaitOne(0))
					return i;
			return -1;
		}
		/// <summary>
		/// Returns the first listed slot that has not set acquired, or -1 when all have.
		/// </summary>
		private int CheckWhoIsNotAcquiredOf(params int[] idxs)
		{
			for (int i = 0; i < idxs.Length; i++)
				if (!CheckIsAcquired(idxs[i]))
					return idxs[i];
			return -1;
		}
		/// <summary>
		/// Like CheckWhoIsNotAcquiredOf, but waits up to timeout for each slot in turn. The worst
		/// case therefore adds up to timeout times the number of slots.
		/// </summary>
		private int CheckWhoIsNotAcquiredOfT(int timeout, params int[] idxs)
		{
			for (int i = 0; i < idxs.Length; i++)
				if (!WaitStart(idxs[i], timeout))
					return idxs[i];
			return -1;
		}
		/// <summary>
		/// Despite its name, this asserts that no slot from idx onward holds the lock, and throws
		/// naming the first one that does.
		/// </summary>
		private void e_CheckWhoIsAcquiredFrom(int idx)
		{
			int who;
			if ((who = CheckWhoIsAcquiredFrom(idx)) >= 0)
				throw new Exception(String.Format("Error - {0} зашел", who));
		}
		/// <summary>
		/// Asserts that every listed slot has acquired, and throws naming the first that has not.
		/// </summary>
		private void e_CheckWhoIsNotAcquiredOf(params int[] idxs)
		{
			int who;
			if ((who = CheckWhoIsNotAcquiredOf(idxs)) >= 0)
				throw new Exception(String.Format("Error - {0} не зашел", who));
		}
		private void e_CheckWhoIsNotAcquiredOfT(int timeout, params int[] idxs)
		{
			int who;
			if ((who = CheckWhoIsNotAcquiredOfT(timeout, idxs)) >= 0)
				throw new Exception(String.Format("Error - {0} не зашел", who));
		}
		private bool CheckIsFinished(int i) { return mres[i][3].WaitOne(0); }
		/// <summary>
		/// Asserts that every listed slot has already set finish, and throws naming the first still
		/// running.
		/// </summary>
		private void e_CheckWhoIsNotFinishedOf(params int[] idxs)
		{
			for (int i = 0; i < idxs.Length; i++)
				if (!CheckIsFinished(idxs[i]))
					throw new Exception(String.Format("Error - {0} не вышел", idxs[i]));
		}
		private void e_CheckWhoIsNotFinishedOfT(int timeout, params int[] idxs)
		{
			for (int i = 0; i < idxs.Length; i++)
				if (!WaitFinish(idxs[i], timeout))
					throw new Exception(String.Format("Error - {0} не вышел", idxs[i]));
		}
		/// <summary>
		/// Waits up to timeout for each slot in order, so a run of 64 slots can take up to 6.4 s in
		/// the worst case.
		/// </summary>
		private void e_CheckWhoIsNotFinishedOfTAll(int timeout)
		{
			for (int i = 0; i < mres.Length; i++)
				if (!WaitFinish(i, timeout))
					throw new Exception(String.Format("Error - {0} не вышел", i));
		}
		/// <summary>
		/// Asserts that none of the listed slots has finished, and throws naming the first that
		/// has.
		/// </summary>
		private void e_CheckWhoIsFinishedOf(params int[] idxs)
		{
			for (int i = 0; i < idxs.Length; i++)
				if (CheckIsFinished(idxs[i]))
					throw new Exception(String.Format("Error - {0} вышел", idxs[i]));
		}

		/// <summary>
		/// Start releases the worker's initial wait, and the event stays set. Finish sets step,
		/// which the worker resets after consuming it, so each Finish advances exactly one phase.
		/// </summary>
		private void Start(int i) { mres[i][0].Set(); }
		private void Finish(int i) { mres[i][2].Set(); }
		private void WaitStart(int i) { mres[i][1].WaitOne(); }
		private bool WaitStart(int i, int timeout) { return mres[i][1].WaitOne(timeout); }
		private void WaitFinish(int i) { mres[i][3].WaitOne(); }
		private bool WaitFinish(int i, int timeout) { return mres[i][3].WaitOne(timeout); }

		/// <summary>
		/// Worker body. It waits for start, acquires as reader or writer with the given timeout,
		/// and signals acquired. It then follows the step handshakes, with optional nested or
		/// upgrade phases, and releases whatever it still holds. Every exit path sets finish in the
		/// finally block.
		/// </summary>
		private void RWFunc(object[] param)
		{
			int i = (int)param[0];
			bool writer = (bool)param[1];
			int timeout = (int)param[2];
			ManualResetEvent start = (ManualResetEvent)param[3];
			ManualResetEvent accquired = (ManualResetEvent)param[4];
			ManualResetEvent step = (ManualResetEvent)param[5];
			ManualResetEvent finish = (ManualResetEvent)param[6];

			try
			{
				start.WaitOne();
				switch (i)
				{
					case 0: i = 0; break;
					case 1: i = 1; break;
					case 2: i = 2; break;
					case 3: i = 3; break;
					case 4: i = 4; break;
					case 5: i = 5; break;
				}

				// Acquired is set only when this call returns normally. A timeout or abort that
				// throws here skips straight to the catch, so acquired stays unset and only finish
				// is signalled.
				if (writer) m_RW.AcquireWriterLock(timeout);
				else m_RW.AcquireReaderLock(timeout);

				accquired.Set();
				Print(String.Format("->{0}{1}, ", writer ? "w" : "r", i));

				// The Reset after the wait returns lets the next Finish act as a fresh signal for
				// a later phase.
				step.WaitOne();
				step.Reset();

				switch (i)
				{
					case 0: i = 0; break;
					case 1: i = 1; break;
					case 2: i = 2; break;
					case 3: i = 3; break;
					case 4: i = 4; break;
					case 5: i = 5; break;
				}

				if (inside)
				{
					if (writer) m_RW.AcquireWriterLock(timeout);
					else m_RW.AcquireReaderLock(timeout);

					Print(String.Format("-->{0}{1}, ", writer ? "w" : "r", i));

					// Releases whichever mode the nested acquire took, leaving the outer hold from
					// the first acquire in place.
					if (m_RW.IsReaderLockHeld) m_RW.ReleaseReaderLock();
					if (m_RW.IsWriterLockHeld) m_RW.ReleaseWriterLock();

					Print(String.Format("<--{0}{1}, ", writer ? "w" : "r", i));

					// This wait is not followed by Reset, so the step stays set and the worker
					// falls through the later phases until it releases.
					step.WaitOne();
				}

				// Both branches upgrade. A worker that entered as reader and reaches here
				// therefore turns writer and needs three Finish calls in total: one before the
				// upgrade, one before the downgrade, and one before the final release.
				if (upgrade)
				{
					object lc = null;
					if (writer) lc = m_RW.UpgradeToWriterLock(timeout);
					else lc = m_RW.UpgradeToWriterLock(timeout);

					Print(String.Format("-->w{0}, ", i));
					step.WaitOne();
					step.Reset();

					switch (i)
					{
						case 0: i = 0; break;
						case 1: i = 1; break;
						case 2: i = 2; break;
						case 3: i = 3; break;
						case 4: i = 4; break;
						case 5: i = 5; break;
					}

					// The cookie returned by the upgrade is handed back here so that the lock can
					// return the worker to its reader hold.
					if (m_RW.IsWriterLockHeld) m_RW.DowngradeFromWriterLock(ref lc);

					Print(String.Format("<--{0}{1}, ", writer ? "w" : "r", i));
					step.WaitOne();
					step.Reset();
				}

				switch (i)
				{
					case 0: i = 0; break;
					case 1: i = 1; break;
					case 2: i = 2; break;
					case 3: i = 3; break;
					case 4: i = 4; break;
					case 5: i = 5; break;
				}

				// Checks both modes, because after a downgrade or a nested phase the held mode can
				// differ from the writer flag.
				if (m_RW.IsReaderLockHeld) m_RW.ReleaseReaderLock();
				if (m_RW.IsWriterLockHeld) m_RW.ReleaseWriterLock();
				Print(String.Format("<-{0}{1}, ", writer ? "w" : "r", i));
			}
			catch (Exception ex)
			{
				// Cancels an abort from Test9 or Test10, so the worker can log it and still run
				// the finally block that sets finish.
				if (ex is ThreadAbortException) Thread.ResetAbort();
				switch (i)
				{
					case 0: i = 0; break;
					case 1: i = 1; break;
					case 2: i = 2; break;
					case 3: i = 3; break;
					case 4: i = 4; break;
					case 5: i = 5; break;
				}

				Print(String.Format("<x{0}{1}, ", writer ? "w" : "r", i));
				LogControl(ex.ToString());
			}
			finally
			{
				finish.Set();
			}
		}

		/// <summary>
		/// Serializes appends from all worker threads so that trace fragments from different
		/// threads are never lost.
		/// </summary>
		private void Print(string line)
		{
			lock (slock)
				s += line;
		}
		private void ClearOutput()
		{
			lock (slock)
				s = "";
		}
		/// <summary>
		/// Writes an exception text on its own lines in the shared trace.
		/// </summary>
		private void LogControl(string msg) { Print("\r\n" + msg + "\r\n"); }
	}
}
