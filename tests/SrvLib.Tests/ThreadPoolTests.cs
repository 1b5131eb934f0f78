using System;
using System.Collections.Generic;
using System.Threading;
using lanvaria.Service.ThreadPools;
using Xunit;

namespace SrvLib.Tests
{
	public class ThreadPoolTests
	{
		/// <summary>
		/// Starts one task that records its worker thread and waits for the gate.
		/// </summary>
		private static ThreadStart Blocked(List<Thread> workers, CountdownEvent started, ManualResetEvent gate, CountdownEvent done)
		{
			return () =>
			{
				lock (workers) workers.Add(Thread.CurrentThread);
				started.Signal();
				gate.WaitOne();
				done.Signal();
			};
		}

		/// <summary>
		/// Without minimizing, a busy worker over the lowered limit is kept when it finishes,
		/// so raising the limit again runs tasks on the same two threads.
		/// </summary>
		private static void AssertKeptWorkersRunAgain(IThreadPool pool, Action<int> setMaxThreadCount)
		{
			List<Thread> first = new List<Thread>(), second = new List<Thread>();
			foreach (List<Thread> workers in new[] { first, second })
			{
				CountdownEvent started = new CountdownEvent(2), done = new CountdownEvent(2);
				ManualResetEvent gate = new ManualResetEvent(false);
				pool.StartThread(Blocked(workers, started, gate, done), null);
				pool.StartThread(Blocked(workers, started, gate, done), null);
				Assert.True(started.Wait(5000));
				if (workers == first)
					setMaxThreadCount(1);
				gate.Set();
				Assert.True(done.Wait(5000));
				if (workers == first)
				{
					Thread.Sleep(500);
					setMaxThreadCount(2);
				}
			}
			Assert.Equal(new HashSet<Thread>(first), new HashSet<Thread>(second));
		}

		[Fact]
		public void ConcurrentPoolRevivesWorkerKeptWhenLimitDropped()
		{
			using (MyThreadPoolConcurrent pool = MyThreadPoolConcurrent.CreatePool_ThreadInstances(2, false, null))
				AssertKeptWorkersRunAgain(pool, n => pool.MaxThreadCount = n);
		}

		[Fact]
		public void BlockingPoolRevivesWorkerKeptWhenLimitDropped()
		{
			using (MyThreadPoolBlocking pool = MyThreadPoolBlocking.CreatePool_ThreadInstances(2, false, null))
				AssertKeptWorkersRunAgain(pool, n => pool.MaxThreadCount = n);
		}
	}
}
