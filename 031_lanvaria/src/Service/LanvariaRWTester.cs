/*
 * Drives timed scenarios against LanvariaRWLock. Each scenario spawns worker threads that run
 * RWFunc, and each worker is steered through four ManualResetEvents (start, acquired, finisher,
 * finished) kept in the shared mres field. The controlling thread releases workers with Start and
 * lets time pass with Pause. It then asserts which workers have or have not acquired or finished
 * through the e_ checks, which throw on the first mismatch, and it releases lock holders with
 * Finish. RWFuncStart runs Test8 and then AfterTest, which waits for every worker and disposes the
 * events. Progress markers and errors gather in the string s through Print under slock. The flags
 * inside and upgrade, read by workers after their first Finish, switch RWFunc into a nested
 * re-acquire path or an upgrade/downgrade path.
 */
using System;
using System.Text;
using lanvaria.Objects;
using System.Threading;

namespace lanvaria.Service {
	internal class LanvariaRWTester {

		public LanvariaRWTester() {
		}

		/// <summary>
		/// Nothing in this class sets this event, so each Pause waits out its full timeout.
		/// </summary>
		private ManualResetEvent m_StopEvent = new ManualResetEvent(false);
		/// <summary>
		/// The one lock instance that all RWFunc workers contend on; it lasts across scenarios,
		/// since each test rebuilds only the event arrays.
		/// </summary>
		private LanvariaRWLock m_RW = new LanvariaRWLock();



		/// <summary>
		/// Clears the output buffer, then hands RWFuncStart to ResourceCounter.StartThread, so the
		/// scenario's blocking waits run on that started thread.
		/// </summary>
		private void Start() {
			ClearOutput();
			ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo() { InvokerAlternative = new CommonHandler(RWFuncStart) });
		}

		/// <summary>
		/// Per-worker events for the current scenario. [0] start is set by Start. [1] acquired is
		/// set by the worker once it holds the lock and is never reset, so it records "has ever
		/// acquired". [2] finisher is set by Finish and reset by the worker after each wake. [3]
		/// finished is set in RWFunc's finally. Each test replaces the whole array, and every check
		/// helper indexes whichever array is current.
		/// </summary>
		private ManualResetEvent[][] mres;
		/// <summary>
		/// Gathers the failure text that Test2 to Test10 append. RWFuncStart creates it before
		/// running a scenario and prints its contents at the end.
		/// </summary>
		private StringBuilder sb;
		/// <summary>
		/// Test8 catches its own exceptions, so this handler only sees failures from AfterTest,
		/// such as workers that did not finish within 500 ms. The collected text is printed either
		/// way.
		/// </summary>
		private void RWFuncStart(object[] param) {
			sb = new StringBuilder();
			try {
				Test8();
				AfterTest();
			} catch (Exception ex) {
				sb.Append(ex.ToString() + "\r\n\r\n");
			}
			Print(sb.ToString());
		}


		/// <summary>
		/// Checks that a queued writer blocks later readers. Readers 0 and 1 hold the lock, then
		/// writer 2 queues. Readers 3 to 5, arriving after the writer, must wait even though only
		/// readers hold the lock. The writer gets in only after both readers leave, and readers 3
		/// to 5 get in only after the writer leaves.
		/// </summary>
		private void Test1() {
			string name = "";
			try {
				name = "Test1";
				// 0: R,1: R,2: W,3: R,4: R,5: R
				Print(name + ": R,R,W,R,R,R\r\n");
				int cnt = 6;
				mres = new ManualResetEvent[cnt][];
				int i, j;
				for (i = 0; i < mres.Length; i++) {
					mres[i] = new ManualResetEvent[4];
					// [0] - start
					// [1] - acquire
					// [2] - finish
					// [3] - finished
					for (j = 0; j < mres[i].Length; j++) {
						// Each worker gets four events created with the argument false; the guard
						// before the first Start expects worker 0's acquired event to begin
						// unsignaled.
						mres[i][j] = ResourceCounter.CreateEvent(false);
					}
				}
				bool[] isWriter = new bool[cnt];
				for (i = 0; i < cnt; i++) {
					isWriter[i] = false;
				}
				// Only worker 2 takes the writer lock; every other worker is a reader.
				isWriter[2] = true;
				int[] timeout = new int[cnt];
				for (i = 0; i < cnt; i++) {
					// A 10-second timeout is far longer than any wait in this scenario, so no
					// acquire here is expected to time out.
					timeout[i] = 10000;
				}
				// thread starts
				for (i = 0; i < cnt; i++) {
					// Each worker thread blocks on its start event until Start(i) is called, so
					// the order of the Start calls, not the order of thread creation, fixes the
					// order in which workers reach the lock.
					ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo() {
					                                InvokerAlternative = new CommonHandler(RWFunc),
					                                InvokerParam = new object[] { i,
					                                                              isWriter[i],
					                                                              timeout[i],
					                                                              mres[i][0],
					                                                              mres[i][1],
					                                                              mres[i][2],
					                                                              mres[i][3] }
					                            });
				}
				// test process
				if (CheckIsAcquired(0)) {
					// Guards against a fresh acquired event that already reads as set, which would
					// make every later acquired check meaningless.
					throw new Exception("Евенты косые");
				}
				Start(0);
				// This overload of WaitStart waits on the acquired event, so it confirms reader 0
				// holds the lock within 200 ms before anyone else is released.
				if (!WaitStart(0, 200)) {
					throw new Exception("Error - читатель 0 не зашел");
				}
				Start(1);
				if (!WaitStart(1, 200)) {
					throw new Exception("Error - читатель 1 не зашел");
				}
				Start(2);
				// The 10 ms gaps give each worker time to reach its acquire call in index order,
				// so the queue order matches the order the assertions assume.
				Pause(10);
				Start(3);
				Pause(10);
				Start(4);
				Pause(10);
				Start(5);
				// The default 20 ms pause lets the lock react before the checks below poll with
				// zero wait; anything slower than that window would read as not acquired.
				Pause();
				if (CheckIsAcquired(2)) {
					throw new Exception("Error - писатель 2 зашел");
				}
				if (CheckIsAcquired(3)) {
					throw new Exception("Error - читатель 3 зашел");
				}
				if (CheckIsAcquired(4)) {
					throw new Exception("Error - читатель 4 зашел");
				}
				if (CheckIsAcquired(5)) {
					throw new Exception("Error - читатель 5 зашел");
				}
				// Releasing one of the two initial readers must admit nobody, because reader 1
				// still holds the lock.
				Finish(0);
				Pause();
				if (CheckIsAcquired(2)) {
					throw new Exception("Error - писатель 2 зашел");
				}
				if (CheckIsAcquired(3)) {
					throw new Exception("Error - читатель 3 зашел");
				}
				if (CheckIsAcquired(4)) {
					throw new Exception("Error - читатель 4 зашел");
				}
				if (CheckIsAcquired(5)) {
					throw new Exception("Error - читатель 5 зашел");
				}
				// With both initial readers gone, writer 2 must be in, and readers 3 to 5 must
				// still be blocked behind it.
				Finish(1);
				Pause();
				if (!CheckIsAcquired(2)) {
					throw new Exception("Error - писатель 2 не зашел");
				}
				if (CheckIsAcquired(3)) {
					throw new Exception("Error - читатель 3 зашел");
				}
				if (CheckIsAcquired(4)) {
					throw new Exception("Error - читатель 4 зашел");
				}
				if (CheckIsAcquired(5)) {
					throw new Exception("Error - читатель 5 зашел");
				}
				// Releasing the writer must admit all three queued readers together.
				Finish(2);
				Pause();
				if (!CheckIsAcquired(3)) {
					throw new Exception("Error - читатель 3 не зашел");
				}
				if (!CheckIsAcquired(4)) {
					throw new Exception("Error - читатель 4 не зашел");
				}
				if (!CheckIsAcquired(5)) {
					throw new Exception("Error - читатель 5 не зашел");
				}
				Finish(3);
				Finish(4);
				Finish(5);
				// Waits up to 100 ms per worker, one worker at a time, so a hang in any release
				// path fails here.
				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(string.Format("\r\n{0} success\r\n", name));
			} catch (Exception ex) {
				// Unlike the later tests, this one reports failures through Print rather than sb.
				Print(string.Format("\r\n{0} error\r\n{1}\r\n", name, ex.ToString()));
			}
		}

		/// <summary>
		/// Checks hand-over order for W0,R1,R2,W3,W4,R5,W6,R7,R8. Consecutive readers must be
		/// admitted as one group, and otherwise the lock passes strictly in arrival order, so each
		/// step admits exactly the next writer or the next run of readers.
		/// </summary>
		private void Test2() {
			string name = "";
			try {
				name = "Test2";
				// 0: W,1: R,2: R,3: W,4: W,5: R,6: W,7: R,8: R
				Print(name + ": W,R,R,W,W,R,W,R,R\r\n");
				int cnt = 9;
				mres = new ManualResetEvent[cnt][];
				int i, j;
				for (i = 0; i < mres.Length; i++) {
					mres[i] = new ManualResetEvent[4];
					// [0] - start
					// [1] - acquire
					// [2] - finish
					// [3] - finished
					for (j = 0; j < mres[i].Length; j++) {
						mres[i][j] = ResourceCounter.CreateEvent(false);
					}
				}
				bool[] isWriter = new bool[cnt];
				for (i = 0; i < cnt; i++) {
					isWriter[i] = false;
				}
				isWriter[0] = true;
				isWriter[3] = true;
				isWriter[4] = true;
				isWriter[6] = true;
				int[] timeout = new int[cnt];
				for (i = 0; i < cnt; i++) {
					timeout[i] = 10000;
				}
				// thread starts
				for (i = 0; i < cnt; i++) {
					ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo() {
					                                InvokerAlternative = new CommonHandler(RWFunc),
					                                InvokerParam = new object[] { i,
					                                                              isWriter[i],
					                                                              timeout[i],
					                                                              mres[i][0],
					                                                              mres[i][1],
					                                                              mres[i][2],
					                                                              mres[i][3] }
					                            });
				}
				// test process
				if (CheckIsAcquired(0)) {
					throw new Exception("Евенты косые");
				}
				Start(0);
				if (!WaitStart(0, 200)) {
					throw new Exception("Error - писатель 0 не зашел");
				}
				Start(1);
				Pause(10);
				Start(2);
				Pause(10);
				Start(3);
				Pause(10);
				Start(4);
				Pause(10);
				Start(5);
				Pause(10);
				Start(6);
				Pause(10);
				Start(7);
				Pause(10);
				Start(8);
				Pause(10);
				Pause();
				// The first check throws unless worker 0 has acquired; the second throws if any
				// worker from 1 onward has.
				e_CheckWhoIsNotAcquiredOf(0);
				e_CheckWhoIsAcquiredFrom(1);
				Finish(0);
				Pause();
				// After writer 0 leaves, readers 1 and 2 must both be in, while writer 3 keeps
				// everyone from index 3 on waiting.
				e_CheckWhoIsNotAcquiredOf(new int[] { 1, 2 });
				e_CheckWhoIsAcquiredFrom(3);
				// Finishing only reader 1 must not admit writer 3, because reader 2 still holds
				// the lock. The check on 1 and 2 still passes, since acquired events stay set
				// after release.
				Finish(1);
				Pause();
				e_CheckWhoIsNotAcquiredOf(new int[] { 1, 2 });
				e_CheckWhoIsAcquiredFrom(3);
				Finish(2);
				Pause();
				e_CheckWhoIsNotAcquiredOf(new int[] { 3 });
				e_CheckWhoIsAcquiredFrom(4);
				Finish(3);
				Pause();
				e_CheckWhoIsNotAcquiredOf(new int[] { 4 });
				e_CheckWhoIsAcquiredFrom(5);
				Finish(4);
				Pause();
				e_CheckWhoIsNotAcquiredOf(new int[] { 5 });
				e_CheckWhoIsAcquiredFrom(6);
				Finish(5);
				Pause();
				e_CheckWhoIsNotAcquiredOf(new int[] { 6 });
				e_CheckWhoIsAcquiredFrom(7);
				Finish(6);
				Pause();
				// After writer 6 leaves, the trailing readers 7 and 8 must enter together.
				e_CheckWhoIsNotAcquiredOf(new int[] { 7, 8 });
				Finish(7);
				Finish(8);
				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(string.Format("\r\n{0} success\r\n", name));
			} catch (Exception ex) {
				sb.Append(name + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Uses the same queue as Test2, but writer 6 has a 150 ms timeout and must give up while
		/// writer 4 holds the lock. Once writer 6 is gone, releasing writer 4 must admit readers 5,
		/// 7 and 8 as one group.
		/// </summary>
		private void Test3() {
			string name = "";
			try {
				name = "Test3";
				// 0: W,1: R,2: R,3: W   4: W,5: R,6: Wx,7: R,8: R
				Print(name + ": W,R,R,W,W,R,Wx,R,R\r\n");
				int cnt = 9;
				mres = new ManualResetEvent[cnt][];
				int i, j;
				for (i = 0; i < mres.Length; i++) {
					mres[i] = new ManualResetEvent[4];
					// [0] - start
					// [1] - acquire
					// [2] - finish
					// [3] - finished
					for (j = 0; j < mres[i].Length; j++) {
						mres[i][j] = ResourceCounter.CreateEvent(false);
					}
				}
				bool[] isWriter = new bool[cnt];
				for (i = 0; i < cnt; i++) {
					isWriter[i] = false;
				}
				isWriter[0] = true;
				isWriter[3] = true;
				isWriter[4] = true;
				isWriter[6] = true;
				int[] timeout = new int[cnt];
				for (i = 0; i < cnt; i++) {
					timeout[i] = 10000;
				}
				// This short timeout lets writer 6 expire during the run, while every other worker
				// keeps the 10-second timeout.
				timeout[6] = 150;
				// thread starts
				for (i = 0; i < cnt; i++) {
					ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo() {
					                                InvokerAlternative = new CommonHandler(RWFunc),
					                                InvokerParam = new object[] { i,
					                                                              isWriter[i],
					                                                              timeout[i],
					                                                              mres[i][0],
					                                                              mres[i][1],
					                                                              mres[i][2],
					                                                              mres[i][3] }
					                            });
				}
				// test process
				if (CheckIsAcquired(0)) {
					throw new Exception("Евенты косые");
				}
				Start(0);
				if (!WaitStart(0, 200)) {
					throw new Exception("Error - писатель 0 не зашел");
				}
				Start(1);
				Pause(10);
				Start(2);
				Pause(10);
				Start(3);
				Pause(10);
				Start(4);
				Pause(10);
				Start(5);
				Pause(10);
				Start(6);
				Pause(10);
				Start(7);
				Pause(10);
				Start(8);
				Pause(10);
				Pause();
				e_CheckWhoIsNotAcquiredOf(0);
				e_CheckWhoIsAcquiredFrom(1);
				Finish(0);
				Pause();
				e_CheckWhoIsNotAcquiredOf(new int[] { 1, 2 });
				e_CheckWhoIsAcquiredFrom(3);
				Finish(1);
				Pause();
				e_CheckWhoIsNotAcquiredOf(new int[] { 1, 2 });
				e_CheckWhoIsAcquiredFrom(3);
				Finish(2);
				Pause();
				e_CheckWhoIsNotAcquiredOf(new int[] { 3 });
				e_CheckWhoIsAcquiredFrom(4);
				Finish(3);
				Pause();
				e_CheckWhoIsNotAcquiredOf(new int[] { 4 });
				e_CheckWhoIsAcquiredFrom(5);
				// After this pause roughly 160 ms separate Start(6) from the next check
				// (10+10+10+20 ms, then four rounds of Finish plus 20 ms, then 30 ms), which is
				// past writer 6's 150 ms timeout.
				Pause(30);
				// Throws unless worker 6 has finished. Before any Finish(6) it can only have
				// finished through an exception from its acquire, because otherwise it would be
				// blocked on its finisher event.
				e_CheckWhoIsNotFinishedOf(6);
				Finish(4);
				Pause();
				e_CheckWhoIsNotAcquiredOf(new int[] { 5, 7, 8 });
				Finish(5);
				Finish(7);
				Finish(8);
				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(string.Format("\r\n{0} success\r\n", name));
			} catch (Exception ex) {
				sb.Append(name + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Writers 4 and 6 (110 ms) and reader 5 (100 ms) must all time out while writer 0 holds
		/// the lock. Afterwards, releasing writer 0 must admit every remaining reader, 1 to 3 and 7
		/// to 8, at once.
		/// </summary>
		private void Test4() {
			string name = "";
			try {
				name = "Test4";
				// 0: W,1: R,2: R,3: R   4: W,5: R   6: W,7: R,8: R
				Print(name + ": W,R,R,R,Wx,Rx,Wx,R,R\r\n");
				int cnt = 9;
				mres = new ManualResetEvent[cnt][];
				int i, j;
				for (i = 0; i < mres.Length; i++) {
					mres[i] = new ManualResetEvent[4];
					// [0] - start
					// [1] - acquire
					// [2] - finish
					// [3] - finished
					for (j = 0; j < mres[i].Length; j++) {
						mres[i][j] = ResourceCounter.CreateEvent(false);
					}
				}
				bool[] isWriter = new bool[cnt];
				for (i = 0; i < cnt; i++) {
					isWriter[i] = false;
				}
				isWriter[0] = true;
				isWriter[4] = true;
				isWriter[6] = true;
				int[] timeout = new int[cnt];
				for (i = 0; i < cnt; i++) {
					timeout[i] = 10000;
				}
				timeout[4] = 110;
				timeout[5] = 100;
				timeout[6] = 110;
				// thread starts
				for (i = 0; i < cnt; i++) {
					ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo() {
					                                InvokerAlternative = new CommonHandler(RWFunc),
					                                InvokerParam = new object[] { i,
					                                                              isWriter[i],
					                                                              timeout[i],
					                                                              mres[i][0],
					                                                              mres[i][1],
					                                                              mres[i][2],
					                                                              mres[i][3] }
					                            });
				}
				// test process
				if (CheckIsAcquired(0)) {
					throw new Exception("Евенты косые");
				}
				Start(0);
				if (!WaitStart(0, 200)) {
					throw new Exception("Error - писатель 0 не зашел");
				}
				Start(1);
				Pause(10);
				Start(2);
				Pause(10);
				Start(3);
				Pause(10);
				Start(4);
				Pause(10);
				Start(5);
				Pause(10);
				Start(6);
				Pause(10);
				Start(7);
				Pause(10);
				Start(8);
				Pause(10);
				Pause();
				e_CheckWhoIsNotAcquiredOf(0);
				e_CheckWhoIsAcquiredFrom(1);
				// After this pause about 160, 150 and 140 ms have passed since workers 4, 5 and 6
				// were started, beyond their 110, 100 and 110 ms timeouts.
				Pause(100);
				e_CheckWhoIsNotFinishedOf(new int[] { 4, 5, 6 });
				// The timed-out workers must have left without ever acquiring, and the
				// long-timeout readers are still blocked behind writer 0.
				e_CheckWhoIsAcquiredFrom(4);
				Finish(0);
				Pause();
				// With no writer left in the queue, all five remaining readers must share the
				// lock.
				e_CheckWhoIsNotAcquiredOf(new int[] { 1, 2, 3, 7, 8 });
				Finish(1);
				Finish(2);
				Finish(3);
				Finish(7);
				Finish(8);
				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(string.Format("\r\n{0} success\r\n", name));
			} catch (Exception ex) {
				sb.Append(name + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Writer 4 waits with a long timeout, while reader 5 (100 ms) and writer 6 (110 ms) behind
		/// it time out. Readers 1 to 3 must enter when writer 0 leaves, writer 4 only after all
		/// three readers leave, and readers 7 and 8 only after writer 4.
		/// </summary>
		private void Test5() {
			string name = "";
			try {
				name = "Test5";
				// 0: W,1: R,2: R,3: R,4: W   5: Rx   6: Wx     7: R,8: R
				Print(": W,R,R,R,W,Rx,Wx,R,R\r\n");
				int cnt = 9;
				mres = new ManualResetEvent[cnt][];
				int i, j;
				for (i = 0; i < mres.Length; i++) {
					mres[i] = new ManualResetEvent[4];
					// [0] - start
					// [1] - acquire
					// [2] - finish
					// [3] - finished
					for (j = 0; j < mres[i].Length; j++) {
						mres[i][j] = ResourceCounter.CreateEvent(false);
					}
				}
				bool[] isWriter = new bool[cnt];
				for (i = 0; i < cnt; i++) {
					isWriter[i] = false;
				}
				isWriter[0] = true;
				isWriter[4] = true;
				isWriter[6] = true;
				int[] timeout = new int[cnt];
				for (i = 0; i < cnt; i++) {
					timeout[i] = 10000;
				}
				timeout[5] = 100;
				timeout[6] = 110;
				// thread starts
				for (i = 0; i < cnt; i++) {
					ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo() {
					                                InvokerAlternative = new CommonHandler(RWFunc),
					                                InvokerParam = new object[] { i,
					                                                              isWriter[i],
					                                                              timeout[i],
					                                                              mres[i][0],
					                                                              mres[i][1],
					                                                              mres[i][2],
					                                                              mres[i][3] }
					                            });
				}
				// test process
				if (CheckIsAcquired(0)) {
					throw new Exception("Евенты косые");
				}
				Start(0);
				if (!WaitStart(0, 200)) {
					throw new Exception("Error - писатель 0 не зашел");
				}
				Start(1);
				Pause(10);
				Start(2);
				Pause(10);
				Start(3);
				Pause(10);
				Start(4);
				Pause(10);
				Start(5);
				Pause(10);
				Start(6);
				Pause(10);
				Start(7);
				Pause(10);
				Start(8);
				Pause(10);
				Pause();
				e_CheckWhoIsNotAcquiredOf(0);
				e_CheckWhoIsAcquiredFrom(1);
				Pause(100);
				// Workers 5 and 6 must have timed out by now, and nothing from writer 4 onward may
				// have acquired.
				e_CheckWhoIsNotFinishedOf(new int[] { 5, 6 });
				e_CheckWhoIsAcquiredFrom(4);
				Finish(0);
				Pause();
				e_CheckWhoIsNotAcquiredOf(new int[] { 1, 2, 3 });
				e_CheckWhoIsAcquiredFrom(4);
				Finish(1);
				Pause();
				// Readers 2 and 3 still hold the lock, so writer 4 keeps waiting.
				e_CheckWhoIsAcquiredFrom(4);
				Finish(2);
				Pause();
				e_CheckWhoIsAcquiredFrom(4);
				Finish(3);
				Pause();
				e_CheckWhoIsNotAcquiredOf(new int[] { 4 });
				e_CheckWhoIsAcquiredFrom(5);
				Finish(4);
				Pause();
				// With workers 5 and 6 gone, readers 7 and 8 follow writer 4 directly.
				e_CheckWhoIsNotAcquiredOf(new int[] { 7, 8 });
				Finish(7);
				Finish(8);
				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(string.Format("\r\n{0} success\r\n", name));
			} catch (Exception ex) {
				sb.Append(name + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Reader 0 holds the lock while writer 1 (100 ms timeout) queues ahead of readers 2 to 4
		/// and writer 5. Readers 2 to 4 must get in once writer 1 gives up, sharing the lock with
		/// reader 0, while writer 5 waits until every reader has left.
		/// </summary>
		private void Test6() {
			string name = "";
			try {
				name = "Test6";
				// 0: R     1: Wx 2:R   3:R     4:R    5: W
				Print(name + ": R,Wx,R,R,R,W\r\n");
				int cnt = 6;
				mres = new ManualResetEvent[cnt][];
				int i, j;
				for (i = 0; i < mres.Length; i++) {
					mres[i] = new ManualResetEvent[4];
					// [0] - start
					// [1] - acquire
					// [2] - finish
					// [3] - finished
					for (j = 0; j < mres[i].Length; j++) {
						mres[i][j] = ResourceCounter.CreateEvent(false);
					}
				}
				bool[] isWriter = new bool[cnt];
				for (i = 0; i < cnt; i++) {
					isWriter[i] = false;
				}
				isWriter[1] = true;
				isWriter[5] = true;
				int[] timeout = new int[cnt];
				for (i = 0; i < cnt; i++) {
					timeout[i] = 10000;
				}
				timeout[1] = 100;
				// thread starts
				for (i = 0; i < cnt; i++) {
					ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo() {
					                                InvokerAlternative = new CommonHandler(RWFunc),
					                                InvokerParam = new object[] { i,
					                                                              isWriter[i],
					                                                              timeout[i],
					                                                              mres[i][0],
					                                                              mres[i][1],
					                                                              mres[i][2],
					                                                              mres[i][3] }
					                            });
				}
				// test process
				if (CheckIsAcquired(0)) {
					throw new Exception("Евенты косые");
				}
				Start(0);
				if (!WaitStart(0, 200)) {
					throw new Exception("Error - писатель 0 не зашел");
				}
				// Workers 1 to 5 are started 10 ms apart, so they queue in index order.
				for (i = 1; i < mres.Length; i++) {
					Start(i);
					Pause(10);
				}
				Pause();
				e_CheckWhoIsNotAcquiredOfT(0);
				e_CheckWhoIsAcquiredFrom(1);
				// Waits up to 100 ms for writer 1 to finish; having never acquired, it can only
				// finish by giving up.
				e_CheckWhoIsNotFinishedOfT(100, 1);
				// Waits up to 100 ms for each reader in turn, giving readers admitted after writer
				// 1 leaves time to appear.
				e_CheckWhoIsNotAcquiredOfT(100, new int[] { 2, 3, 4 });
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
				// Throws if writer 5 has already finished: it must still be waiting, not timed
				// out.
				e_CheckWhoIsFinishedOf(5);
				Finish(4);
				// Reader 4 was the last reader holding the lock, so writer 5 must now acquire
				// within 100 ms.
				e_CheckWhoIsNotAcquiredOfT(100, 5);
				e_CheckWhoIsFinishedOf(5);
				Finish(5);
				Pause();
				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(string.Format("\r\n{0} success\r\n", name));
			} catch (Exception ex) {
				sb.Append(name + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Read by each worker once, after its first Finish, to choose the upgrade-then-downgrade
		/// path. Test8 sets it only around Finish(0), when worker 0 is the only worker being woken.
		/// </summary>
		private volatile bool upgrade;
		/// <summary>
		/// With inside set, each worker re-enters the lock it already holds after its first Finish
		/// and releases that inner hold; a second Finish is needed to release the outer hold. The
		/// checks confirm that R0, W1, W2 and R3 each keep the lock across this nesting and hand it
		/// on only after their second Finish.
		/// </summary>
		private void Test7() {
			string name = "";
			// Set before any worker is started, so every worker sees it after its first Finish.
			inside = true;
			try {
				name = "Test7";
				Print(name + ": R,W,R2,R3,W,R\r\n");
				int cnt = 4;
				mres = new ManualResetEvent[cnt][];
				int i, j;
				for (i = 0; i < mres.Length; i++) {
					mres[i] = new ManualResetEvent[4];
					// [0] - start
					// [1] - acquire
					// [2] - finish
					// [3] - finished
					for (j = 0; j < mres[i].Length; j++) {
						mres[i][j] = ResourceCounter.CreateEvent(false);
					}
				}
				bool[] isWriter = new bool[cnt];
				for (i = 0; i < cnt; i++) {
					isWriter[i] = false;
				}
				isWriter[1] = true;
				isWriter[2] = true;
				int[] timeout = new int[cnt];
				for (i = 0; i < cnt; i++) {
					timeout[i] = 10000;
				}
				// thread starts
				for (i = 0; i < cnt; i++) {
					ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo() {
					                                InvokerAlternative = new CommonHandler(RWFunc),
					                                InvokerParam = new object[] { i,
					                                                              isWriter[i],
					                                                              timeout[i],
					                                                              mres[i][0],
					                                                              mres[i][1],
					                                                              mres[i][2],
					                                                              mres[i][3] }
					                            });
				}
				// test process
				if (CheckIsAcquired(0)) {
					throw new Exception("Евенты косые");
				}
				Start(0);
				if (!WaitStart(0, 200)) {
					throw new Exception("Error - писатель 0 не зашел");
				}
				for (i = 1; i < mres.Length; i++) {
					Start(i);
					Pause(10);
				}
				Pause();
				int n = 100;
				e_CheckWhoIsNotAcquiredOfT(n, 0);
				e_CheckWhoIsAcquiredFrom(1);
				// The first Finish only moves worker 0 into its nested acquire and release; the
				// outer reader lock is still held, so writer 1 stays out.
				Finish(0);
				Pause();
				e_CheckWhoIsAcquiredFrom(1);
				// The second Finish wakes the wait inside the nested branch, which is not followed
				// by a Reset, so worker 0 goes straight to its final release.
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
				// Writer 2 still holds its outer lock, so reader 3 has neither acquired nor given
				// up.
				e_CheckWhoIsFinishedOf(3);
				Finish(2);
				Pause();
				Finish(3);
				Pause();
				Finish(3);
				// Cleared so that workers of later scenarios skip the nested path.
				inside = false;
				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(string.Format("\r\n{0} success\r\n", name));
			} catch (Exception ex) {
				sb.Append(name + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Reader 0 upgrades while reader 1 still holds a read lock, and gets write access only
		/// after reader 1 leaves. While writing it blocks the newly started readers 2 and 3 and
		/// writer 4. After downgrading it shares the lock with readers 2 and 3, and writer 4 waits
		/// until every reader has left before reader 5 follows it.
		/// </summary>
		private void Test8() {
			string name = "";
			try {
				name = "Test8";
				// 0: R0   1: R1    2: R0->W    3: R2    4: R3    5: W4    6: R5
				Print(name + ": R0,R1,R0->W,R2,R3,W4,R5\r\n");
				int cnt = 6;
				mres = new ManualResetEvent[cnt][];
				int i, j;
				for (i = 0; i < mres.Length; i++) {
					mres[i] = new ManualResetEvent[4];
					// [0] - start
					// [1] - acquire
					// [2] - finish
					// [3] - finished
					for (j = 0; j < mres[i].Length; j++) {
						mres[i][j] = ResourceCounter.CreateEvent(false);
					}
				}
				bool[] isWriter = new bool[cnt];
				for (i = 0; i < cnt; i++) {
					isWriter[i] = false;
				}
				// Worker 4 is the only plain writer; workers 0 to 3 and 5 are readers.
				isWriter[4] = true;
				int[] timeout = new int[cnt];
				for (i = 0; i < cnt; i++) {
					timeout[i] = 10000;
				}
				// thread starts
				for (i = 0; i < cnt; i++) {
					ResourceCounter.StartThread(new ResourceCounter.CThreadStartInfo() {
					                                InvokerAlternative = new CommonHandler(RWFunc),
					                                InvokerParam = new object[] { i,
					                                                              isWriter[i],
					                                                              timeout[i],
					                                                              mres[i][0],
					                                                              mres[i][1],
					                                                              mres[i][2],
					                                                              mres[i][3] }
					                            });
				}
				// test process
				if (CheckIsAcquired(0)) {
					throw new Exception("Евенты косые");
				}
				Start(0);
				if (!WaitStart(0, 200)) {
					throw new Exception("Error - 0 не зашел");
				}
				Start(1);
				Pause();
				int n = 100;
				e_CheckWhoIsNotAcquiredOfT(n, 0, 1);
				e_CheckWhoIsAcquiredFrom(2);
				// Worker 0 is the only worker woken while this is true, so it alone calls
				// UpgradeToWriterLock; the call cannot complete while reader 1 holds its lock.
				upgrade = true;
				Finish(0);
				Pause();
				// Cleared before reader 1 is finished, so reader 1 and the workers started below
				// take the plain release path.
				upgrade = false;
				e_CheckWhoIsAcquiredFrom(2);
				for (i = 2; i < mres.Length; i++) {
					Start(i);
					Pause(10);
				}
				Pause();
				// Reader 1 leaving lets worker 0's upgrade complete.
				Finish(1);
				Pause();
				e_CheckWhoIsAcquiredFrom(2);
				// Worker 1 must have exited, and worker 0 must still be running, now as writer.
				e_CheckWhoIsNotFinishedOf(1);
				e_CheckWhoIsFinishedOf(0);
				// This Finish makes worker 0 downgrade back to a read lock and wait again, which
				// lets queued readers 2 and 3 join it.
				Finish(0);
				Pause();
				e_CheckWhoIsNotAcquiredOf(2, 3);
				e_CheckWhoIsAcquiredFrom(4);
				Finish(2);
				Pause();
				e_CheckWhoIsAcquiredFrom(4);
				// Worker 0 now releases its restored read lock; reader 3 still holds a lock, so
				// writer 4 stays out.
				Finish(0);
				Pause();
				e_CheckWhoIsAcquiredFrom(4);
				Finish(3);
				Pause();
				// Once reader 3 leaves, writer 4 must be in, and reader 5 must still wait behind
				// it.
				e_CheckWhoIsAcquiredFrom(5);
				e_CheckWhoIsNotAcquiredOf(4);
				Finish(4);
				Pause();
				e_CheckWhoIsNotAcquiredOf(5);
				Finish(5);
				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(string.Format("\r\n{0} success\r\n", name));
			} catch (Exception ex) {
				sb.Append(name + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// When true, RWFunc acquires and releases the lock once more between two Finish calls;
		/// only Test7 sets it.
		/// </summary>
		private volatile bool inside;
		/// <summary>
		/// Random stress run with 64 workers, about one in five writers and one in five on a 500 ms
		/// timeout. Workers are started in order while random recent threads are aborted and random
		/// batches of the oldest unreleased workers are finished. At the end everything is
		/// released, and each worker must report finished within 100 ms.
		/// </summary>
		private void Test9() {
			string name = "";
			try {
				name = "Test9";
				Print(name + ": Aborts\r\n");
				Random rand = new Random();
				// 64 is the largest number of handles WaitHandle.WaitAll accepts, and AfterTest
				// waits on all the finished events at once.
				int cnt = 64;
				mres = new ManualResetEvent[cnt][];
				int i, j;
				for (i = 0; i < mres.Length; i++) {
					mres[i] = new ManualResetEvent[4];
					// [0] - start
					// [1] - acquire
					// [2] - finish
					// [3] - finished
					for (j = 0; j < mres[i].Length; j++) {
						mres[i][j] = ResourceCounter.CreateEvent(false);
					}
				}
				bool[] isWriter = new bool[cnt];
				for (i = 0; i < cnt; i++) {
					// rand.Next(5) == 0 is true for one value in five, so roughly 13 of the 64
					// workers are writers.
					isWriter[i] = rand.Next(5) == 0;
				}
				int[] timeout = new int[cnt];
				for (i = 0; i < cnt; i++) {
					timeout[i] = rand.Next(5) == 0 ? 500 : 10000;
				}
				// thread starts
				Thread[] threads = new Thread[cnt];
				for (i = 0; i < cnt; i++) {
					ResourceCounter.CThreadStartInfo info = new ResourceCounter.CThreadStartInfo();
					info.InvokerAlternative = new CommonHandler(RWFunc);
					info.InvokerParam = new object[] { i, isWriter[i], timeout[i],
					                                   mres[i][0],
					                                   mres[i][1],
					                                   mres[i][2],
					                                   mres[i][3] };
					// The Thread returned here is kept so the loop below can abort it.
					threads[i] = ResourceCounter.StartThread(info);
				}
				// test process
				if (CheckIsAcquired(0)) {
					throw new Exception("Евенты косые");
				}
				int k = 0;
				for (i = 0; i < mres.Length; i++) {
					Start(i);
					if (rand.Next(5) == 0) {
						// Aborts worker i, i-1 or i-2, clamped to index 0, so a worker may be hit
						// while waiting to start, waiting for the lock or holding it.
						threads[Math.Max(0, i - rand.Next(3))].Abort();
					}
					// k is the oldest worker not yet released by this loop. Of the ten random
					// values, 1 releases one worker, 2 releases up to eight, and the rest release
					// none. A batch may run ahead of i; because finisher is manual-reset, such a
					// worker passes its finisher wait as soon as it acquires.
					if (k < i) {
						switch (rand.Next(10)) {
						case 0:
							break;
						case 1:
							Finish(k++);
							break;
						case 2:
							for (int n = 0; n < 8 && k < mres.Length; n++) {
								Finish(k++);
							}
							break;
						}
					}
					Pause(10);
				}
				Pause();
				// Sets every finisher event again, so each surviving worker can get past its
				// finisher wait whatever was released above.
				for (i = 0; i < mres.Length; i++) {
					Finish(i);
				}
				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(string.Format("\r\n{0} success\r\n", name));
			} catch (Exception ex) {
				sb.Append(name + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Starts 64 random workers one at a time. Each one is either aborted 2 ms after its Start
		/// or released at once, so aborts land while a worker waits for or holds the lock.
		/// </summary>
		private void Test10() {
			string name = "";
			try {
				name = "Test10";
				Print(name + ": Aborts\r\n");
				Random rand = new Random();
				int cnt = 64;
				mres = new ManualResetEvent[cnt][];
				int i, j;
				for (i = 0; i < mres.Length; i++) {
					mres[i] = new ManualResetEvent[4];
					// [0] - start
					// [1] - acquire
					// [2] - finish
					// [3] - finished
					for (j = 0; j < mres[i].Length; j++) {
						mres[i][j] = ResourceCounter.CreateEvent(false);
					}
				}
				bool[] isWriter = new bool[cnt];
				for (i = 0; i < cnt; i++) {
					isWriter[i] = rand.Next(5) == 0;
				}
				int[] timeout = new int[cnt];
				for (i = 0; i < cnt; i++) {
					timeout[i] = rand.Next(5) == 0 ? 500 : 10000;
				}
				// thread starts
				Thread[] threads = new Thread[cnt];
				for (i = 0; i < cnt; i++) {
					ResourceCounter.CThreadStartInfo info = new ResourceCounter.CThreadStartInfo();
					info.InvokerAlternative = new CommonHandler(RWFunc);
					info.InvokerParam = new object[] { i, isWriter[i], timeout[i],
					                                   mres[i][0],
					                                   mres[i][1],
					                                   mres[i][2],
					                                   mres[i][3] };
					threads[i] = ResourceCounter.StartThread(info);
				}
				// test process
				if (CheckIsAcquired(0)) {
					throw new Exception("Евенты косые");
				}
				for (i = 0; i < mres.Length; i++) {
					Start(i);
					switch (rand.Next(2)) {
						case 0:
							Pause(2);
							threads[i].Abort();
							break;
						case 1:
							Finish(i);
							break;
					}
					Pause(2);
				}
				Pause();
				for (i = 0; i < mres.Length; i++) {
					// Releases every worker whose thread was not aborted and that is still
					// waiting.
					Finish(i);
				}
				e_CheckWhoIsNotFinishedOfTAll(100);
				Print(string.Format("\r\n{0} success\r\n", name));
			} catch (Exception ex) {
				sb.Append(name + " error\r\n" + ex.ToString() + "\r\n");
			}
		}

		/// <summary>
		/// Waits up to 500 ms in total for the finished events of the current scenario's workers
		/// and throws if any stays unset. It then gives each non-null event back through
		/// ResourceCounter.DisposeEvent.
		/// </summary>
		private void AfterTest() {
			WaitHandle[] wh = new WaitHandle[mres.Length];
			for (int i = 0; i < mres.Length; i++) {
				wh[i] = mres[i][3];
			}
			if (!WaitHandle.WaitAll(wh, 500)) {
				throw new Exception("Not Finished!");
			}
			// The extra 100 ms lets workers finish their last Print calls after the finished
			// event, which is set in their finally block.
			Pause(100);
			Print("\r\n\r\n");
			for (int i = 0; i < mres.Length; i++) {
				for (int j = 0; j < mres[i].Length; j++) {
					if (mres[i][j] != null) {
						ResourceCounter.DisposeEvent(ref mres[i][j]);
					}
				}
			}
		}

		/// <summary>
		/// Default 20 ms pause used between a state change and the checks that observe it.
		/// </summary>
		private void Pause() {
			m_StopEvent.WaitOne(20, false);
		}
		private void Pause(int timeout) {
			m_StopEvent.WaitOne(timeout, false);
		}

		/// <summary>
		/// Polls the acquired event without waiting. Workers never reset it, so true means the
		/// worker has acquired at some point, even if it has since released.
		/// </summary>
		private bool CheckIsAcquired(int i) {
			return mres[i][1].WaitOne(0, false);
		}
		/// <summary>
		/// Returns the lowest index at or above idx whose worker has acquired, or -1 if none has.
		/// For example, with only workers 1 and 2 acquired, idx 1 returns 1 and idx 3 returns -1.
		/// </summary>
		private int CheckWhoIsAcquiredFrom(int idx) {
			for (int i = idx; i < mres.Length; i++) {
				if (mres[i][1].WaitOne(0, false)) {
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Returns the first listed index whose worker has not acquired, or -1 when all have,
		/// including for an empty list.
		/// </summary>
		private int CheckWhoIsNotAcquiredOf(params int[] idxs) {
			for (int i = 0; i < idxs.Length; i++) {
				if (!CheckIsAcquired(idxs[i])) {
					return idxs[i];
				}
			}
			return -1;
		}
		/// <summary>
		/// Waits up to timeout for each listed worker in turn, so the total wait can reach the
		/// timeout times the list length; it returns the first worker still missing after its wait.
		/// </summary>
		private int CheckWhoIsNotAcquiredOfT(int timeout, params int[] idxs) {
			for (int i = 0; i < idxs.Length; i++) {
				if (!WaitStart(idxs[i], timeout)) {
					return idxs[i];
				}
			}
			return -1;
		}
		/// <summary>
		/// Asserts that no worker from idx onward has ever acquired, naming the first one that has.
		/// </summary>
		private void e_CheckWhoIsAcquiredFrom(int idx) {
			int x = CheckWhoIsAcquiredFrom(idx);
			if (x >= 0) {
				throw new Exception(string.Format("Error - {0} зашел", x));
			}
		}
		/// <summary>
		/// Asserts that every listed worker has acquired, polling without waiting.
		/// </summary>
		private void e_CheckWhoIsNotAcquiredOf(params int[] idxs) {
			int x = CheckWhoIsNotAcquiredOf(idxs);
			if (x >= 0) {
				throw new Exception(string.Format("Error - {0} не зашел", x));
			}
		}
		/// <summary>
		/// Asserts that every listed worker acquires within timeout, each worker waited for in
		/// turn.
		/// </summary>
		private void e_CheckWhoIsNotAcquiredOfT(int timeout, params int[] idxs) {
			int x = CheckWhoIsNotAcquiredOfT(timeout, idxs);
			if (x >= 0) {
				throw new Exception(string.Format("Error - {0} не зашел", x));
			}
		}
		/// <summary>
		/// Polls the finished event, which RWFunc's finally sets whether the worker exits normally
		/// or through an exception.
		/// </summary>
		private bool CheckIsFinished(int i) {
			return mres[i][3].WaitOne(0, false);
		}
		/// <summary>
		/// Asserts that every listed worker has already finished; the tests use this to confirm
		/// that a timed-out worker has given up.
		/// </summary>
		private void e_CheckWhoIsNotFinishedOf(params int[] idxs) {
			for (int i = 0; i < idxs.Length; i++) {
				if (!CheckIsFinished(idxs[i])) {
					throw new Exception(string.Format("Error - {0} не вышел", idxs[i]));
				}
			}
		}
		/// <summary>
		/// Asserts that every listed worker finishes within timeout, each waited for in turn.
		/// </summary>
		private void e_CheckWhoIsNotFinishedOfT(int timeout, params int[] idxs) {
			for (int i = 0; i < idxs.Length; i++) {
				if (!WaitFinish(idxs[i], timeout)) {
					throw new Exception(string.Format("Error - {0} не вышел", idxs[i]));
				}
			}
		}
		/// <summary>
		/// Waits up to timeout for each worker of the current scenario in index order, so the total
		/// can reach timeout times the worker count, for example 64 × 100 ms = 6.4 s in Test9.
		/// </summary>
		private void e_CheckWhoIsNotFinishedOfTAll(int timeout) {
			for (int i = 0; i < mres.Length; i++) {
				if (!WaitFinish(i, timeout)) {
					throw new Exception(string.Format("Error - {0} не вышел", i));
				}
			}
		}
		/// <summary>
		/// Asserts that none of the listed workers has finished yet, for example that a queued
		/// writer has not timed out.
		/// </summary>
		private void e_CheckWhoIsFinishedOf(params int[] idxs) {
			for (int i = 0; i < idxs.Length; i++) {
				if (CheckIsFinished(idxs[i])) {
					throw new Exception(string.Format("Error - {0} вышел", idxs[i]));
				}
			}
		}

		/// <summary>
		/// Lets worker i leave its start wait and call its acquire.
		/// </summary>
		private void Start(int i) {
			mres[i][0].Set();
		}
		/// <summary>
		/// Releases worker i from its current finisher wait. The event is manual-reset, so a Finish
		/// issued before the worker reaches the wait is kept, and the worker's own Reset after
		/// waking makes its next stage need another Finish.
		/// </summary>
		private void Finish(int i) {
			mres[i][2].Set();
		}
		/// <summary>
		/// Blocks until worker i has acquired; it waits on the acquired event, not the start event.
		/// </summary>
		private void WaitStart(int i) {
			mres[i][1].WaitOne();
		}
		private bool WaitStart(int i, int timeout) {
			return mres[i][1].WaitOne(timeout, false);
		}
		/// <summary>
		/// Blocks until worker i has finished, with no timeout.
		/// </summary>
		private void WaitFinish(int i) {
			mres[i][3].WaitOne();
		}
		private bool WaitFinish(int i, int timeout) {
			return mres[i][3].WaitOne(timeout, false);
		}

		// i - index
		// isWriter
		// timeout - timeout
		// starter-event
		// acquired-event
		// finisher-event
		private void RWFunc(object[] param) {
			// The callers fix this array order: index, writer flag, timeout in ms, then the start,
			// acquired, finisher and finished events.
			int i = (int)param[0];
			bool isWriter = (bool)param[1];
			int timeout = (int)param[2];
			ManualResetEvent start = (ManualResetEvent)param[3];
			ManualResetEvent acquired = (ManualResetEvent)param[4];
			ManualResetEvent finisher = (ManualResetEvent)param[5];
			ManualResetEvent finished = (ManualResetEvent)param[6];
			try {
				// There is no timeout here: the worker waits until Start(i) is called or the
				// thread is aborted.
				start.WaitOne();
				switch (i) {
				case 0:
					i = 0;
					break;
				case 1:
					i = 1;
					break;
				case 2:
					i = 2;
					break;
				case 3:
					i = 3;
					break;
				case 4:
					i = 4;
					break;
				case 5:
					i = 5;
					break;
				}
				if (isWriter) {
					m_RW.AcquireWriterLock(timeout);
				} else {
					m_RW.AcquireReaderLock(timeout);
				}
				// Set only after the acquire call returns, so the test's acquired checks mean the
				// lock was obtained.
				acquired.Set();
				// Output markers: "->" for the first acquire, "-->" for the nested or upgraded
				// hold, "<--" for its release, "<-" for the final release and "<x" for an exit
				// through an exception.
				Print(string.Format("->{0}{1}, ", isWriter ? "w" : "r", i));
				finisher.WaitOne();
				// Reset right after waking, so the next finisher wait in this method blocks until
				// another Finish.
				finisher.Reset();
				switch (i) {
				case 0:
					i = 0;
					break;
				case 1:
					i = 1;
					break;
				case 2:
					i = 2;
					break;
				case 3:
					i = 3;
					break;
				case 4:
					i = 4;
					break;
				case 5:
					i = 5;
					break;
				}
				// Acquires the same kind again while keeping the outer hold, then releases once.
				// Test7 expects the outer hold to survive this. The wait that follows is not
				// followed by a Reset, so the same Finish carries the worker on to its final
				// release.
				if (inside) {
					if (isWriter) {
						m_RW.AcquireWriterLock(timeout);
					} else {
						m_RW.AcquireReaderLock(timeout);
					}
					Print(string.Format("-->{0}{1}, ", isWriter ? "w" : "r", i));
					if (m_RW.IsReaderLockHeld) {
						m_RW.ReleaseReaderLock();
					}
					if (m_RW.IsWriterLockHeld) {
						m_RW.ReleaseWriterLock();
					}
					Print(string.Format("<--{0}{1}, ", isWriter ? "w" : "r", i));
					finisher.WaitOne();
				}
				if (upgrade) {
					object oldstate = null;
					if (isWriter) {
						// Both branches call UpgradeToWriterLock; the returned state is handed
						// back to DowngradeFromWriterLock after the next Finish.
						oldstate = m_RW.UpgradeToWriterLock(timeout);
					} else {
						oldstate = m_RW.UpgradeToWriterLock(timeout);
					}
					Print(string.Format("-->w{0}, ", i));
					finisher.WaitOne();
					finisher.Reset();
					switch (i) {
					case 0:
						i = 0;
						break;
					case 1:
						i = 1;
						break;
					case 2:
						i = 2;
						break;
					case 3:
						i = 3;
						break;
					case 4:
						i = 4;
						break;
					case 5:
						i = 5;
						break;
					}
					// Downgrades only when the upgrade left a writer lock held; the reader lock
					// restored by the downgrade is released at the end.
					if (m_RW.IsWriterLockHeld) {
						m_RW.DowngradeFromWriterLock(ref oldstate);
					}
					Print(string.Format("<--{0}{1}, ", isWriter ? "w" : "r", i));
					finisher.WaitOne();
					finisher.Reset();
				}
				switch (i) {
				case 0:
					i = 0;
					break;
				case 1:
					i = 1;
					break;
				case 2:
					i = 2;
					break;
				case 3:
					i = 3;
					break;
				case 4:
					i = 4;
					break;
				case 5:
					i = 5;
					break;
				}
				// Checks the reader lock first, then the writer lock, each only if held, so a
				// reader, a writer or a downgraded upgrader each releases the one lock it holds.
				if (m_RW.IsReaderLockHeld) {
					m_RW.ReleaseReaderLock();
				}
				if (m_RW.IsWriterLockHeld) {
					m_RW.ReleaseWriterLock();
				}
				Print(string.Format("<-{0}{1}, ", isWriter ? "w" : "r", i));
			} catch (Exception ex) {
				if (ex is ThreadAbortException) {
					// ResetAbort cancels the abort, so this handler and the finally run to
					// completion and the thread ends normally.
					Thread.ResetAbort();
				}
				switch (i) {
				case 0:
					i = 0;
					break;
				case 1:
					i = 1;
					break;
				case 2:
					i = 2;
					break;
				case 3:
					i = 3;
					break;
				case 4:
					i = 4;
					break;
				case 5:
					i = 5;
					break;
				}
				Print(string.Format("<x{0}{1}, ", isWriter ? "w" : "r", i));
				// Writes the full exception text into the shared output buffer after the "<x"
				// marker.
				LogControl(ex.ToString());
			} finally {
				// Runs on every exit from the try; all finished checks and AfterTest wait on this
				// event.
				finished.Set();
			}
		}



		// быстрый вывод в консоль
		private string s = "";
		/// <summary>
		/// Guards s, because every worker thread and the test thread append to it concurrently.
		/// </summary>
		private object slock = new object();
		/// <summary>
		/// Appends under slock; each call builds a new string from the old contents plus the line.
		/// </summary>
		private void Print(string line) {
			lock (slock) {
				s += line;
			}
		}

		// очистка консоли
		private void ClearOutput() {
			// Empties the buffer under the same lock that Print uses.
			lock (slock) {
				s = "";
			}
		}

		/// <summary>
		/// Surrounds the message with line breaks so exception text starts on its own line between
		/// the inline markers.
		/// </summary>
		private void LogControl(string msg) {
			Print("\r\n" + msg + "\r\n");
		}

	}

}
