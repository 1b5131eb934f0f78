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

		[Fact]
		public void ConcurrentPoolRevivesWorkerKeptWhenLimitDropped()
		{
			// Without minimizing, a busy worker over the lowered limit is kept when it finishes,
			// so raising the limit again runs tasks on the same two threads.
			MyThreadPoolConcurrent pool = MyThreadPoolConcurrent.CreatePool_ThreadInstances(2, false, null);
			List<Thread> first = new List<Thread>(), second = new List<Thread>();
			CountdownEvent started = new CountdownEvent(2), done = new CountdownEvent(2);
			ManualResetEvent gate = new ManualResetEvent(false);
			pool.StartThread(Blocked(first, started, gate, done), null);
			pool.StartThread(Blocked(first, started, gate, done), null);
			Assert.True(started.Wait(5000));
			pool.MaxThreadCount = 1;
			gate.Set();
			Assert.True(done.Wait(5000));
			Thread.Sleep(500);

			pool.MaxThreadCount = 2;
			started = new CountdownEvent(2); done = new CountdownEvent(2);
			gate = new ManualResetEvent(false);
			pool.StartThread(Blocked(second, started, gate, done), null);
			pool.StartThread(Blocked(second, started, gate, done), null);
			Assert.True(started.Wait(5000));
			gate.Set();
			Assert.True(done.Wait(5000));
			Assert.Equal(new HashSet<Thread>(first), new HashSet<Thread>(second));
			pool.Dispose();
		}

		[Fact]
		public void BlockingPoolRevivesWorkerKeptWhenLimitDropped()
		{
			MyThreadPoolBlocking pool = MyThreadPoolBlocking.CreatePool_ThreadInstances(2, false, null);
			List<Thread> first = new List<Thread>(), second = new List<Thread>();
			CountdownEvent started = new CountdownEvent(2), done = new CountdownEvent(2);
			ManualResetEvent gate = new ManualResetEvent(false);
			pool.StartThread(Blocked(first, started, gate, done), null);
			pool.StartThread(Blocked(first, started, gate, done), null);
			Assert.True(started.Wait(5000));
			pool.MaxThreadCount = 1;
			gate.Set();
			Assert.True(done.Wait(5000));
			Thread.Sleep(500);

			pool.MaxThreadCount = 2;
			started = new CountdownEvent(2); done = new CountdownEvent(2);
			gate = new ManualResetEvent(false);
			pool.StartThread(Blocked(second, started, gate, done), null);
			pool.StartThread(Blocked(second, started, gate, done), null);
			Assert.True(started.Wait(5000));
			gate.Set();
			Assert.True(done.Wait(5000));
			Assert.Equal(new HashSet<Thread>(first), new HashSet<Thread>(second));
			pool.Dispose();
		}
	}
}
