using System;
using System.Collections;
using System.Threading;
using lanvaria.Service;
using Xunit;

namespace SrvLib.Tests
{
	public class ThreadedSubscribedQueueTests
	{
		[Fact]
		public void SubscriberGetsMessagesAfterClearQueue()
		{
			// ClearQueue drops a single-mode subscriber's queued messages; the ones registered
			// after it still reach the subscriber.
			ManualResetEvent started = new ManualResetEvent(false);
			ManualResetEvent gate = new ManualResetEvent(false);
			ManualResetEvent gotlast = new ManualResetEvent(false);
			ArrayList got = ArrayList.Synchronized(new ArrayList());
			Guid a = Guid.NewGuid(), b = Guid.NewGuid();
			ThreadedSubscribedQueue q = new ThreadedSubscribedQueue(1, true);
			q.Subscribe(a, o => { started.Set(); gate.WaitOne(5000); });
			q.Subscribe(b, o => { got.Add(o); if ("b3".Equals(o)) gotlast.Set(); });

			// The only worker is held by a's handler, so b's messages wait in the queue.
			Assert.True(q.RegisterMessageFor(a, "a1"));
			Assert.True(started.WaitOne(5000));
			Assert.True(q.RegisterMessageFor(b, "b1"));
			Assert.True(q.RegisterMessageFor(b, "b2"));
			q.ClearQueue();
			gate.Set();

			Assert.True(q.RegisterMessageFor(b, "b3"));
			Assert.True(gotlast.WaitOne(3000));
			Assert.Equal(new ArrayList { "b3" }, got);
			q.Dispose();
		}
	}
}
