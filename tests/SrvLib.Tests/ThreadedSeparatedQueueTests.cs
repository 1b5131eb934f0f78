using System.Threading;
using lanvaria.Service;
using Xunit;

namespace SrvLib.Tests
{
	public class ThreadedSeparatedQueueTests
	{
		[Fact]
		public void SwitchFromHoldToReleaseKeepsDelivering()
		{
			// The thread model goes from Hold back to Release while the Hold worker runs; later
			// messages still reach the handler.
			ManualResetEvent first = new ManualResetEvent(false);
			ManualResetEvent second = new ManualResetEvent(false);
			ThreadedSeparatedQueue q = new ThreadedSeparatedQueue(o =>
			{
				if ("first".Equals(o)) first.Set();
				if ("second".Equals(o)) second.Set();
			});
			q.ThreadModel = ThreadedSeparatedQueue.EThreadModel.Hold;
			q.RegisterMessage("first");
			Assert.True(first.WaitOne(5000));
			// Gives the timer time to put a Hold worker in place of the first Release one.
			Thread.Sleep(500);

			q.ThreadModel = ThreadedSeparatedQueue.EThreadModel.Release;
			q.RegisterMessage("second");
			Assert.True(second.WaitOne(5000));
			q.Dispose();
		}

		[Fact]
		public void SwitchFromHoldTmpToReleaseKeepsDelivering()
		{
			// The thread model goes from HoldTmp to Release while the HoldTmp worker waits for more
			// messages; later messages still reach the handler.
			ManualResetEvent first = new ManualResetEvent(false);
			ManualResetEvent second = new ManualResetEvent(false);
			ThreadedSeparatedQueue q = new ThreadedSeparatedQueue(o =>
			{
				if ("first".Equals(o)) first.Set();
				if ("second".Equals(o)) second.Set();
			});
			q.ThreadModel = ThreadedSeparatedQueue.EThreadModel.HoldTmp;
			q.RegisterMessage("first");
			Assert.True(first.WaitOne(5000));
			// After a message the HoldTmp worker keeps waiting for about 900 ms.
			Thread.Sleep(200);

			q.ThreadModel = ThreadedSeparatedQueue.EThreadModel.Release;
			q.RegisterMessage("second");
			Assert.True(second.WaitOne(5000));
			q.Dispose();
		}
	}
}
