using System;
using System.Collections.Generic;
using System.Threading;
using Lanvaria.Common.Threading;
using Xunit;

namespace LanvariaLibs.Tests
{
    public class ThreadedQueueTests
    {
        [Fact]
        public void MessageAfterAFailedBatchIsStillDelivered()
        {
            // A handler throws in the middle of a batch; the message queued meanwhile still reaches
            // the handler after the rest of the batch.
            List<object> got = new List<object>();
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent gate = new ManualResetEvent(false);
            ManualResetEvent last = new ManualResetEvent(false);
            ThreadedQueue queue = null;
            queue = new ThreadedQueue(o =>
            {
                if ((string)o == "x") { started.Set(); gate.WaitOne(5000); }
                lock (got) got.Add(o);
                if ((string)o == "boom") { queue.RegisterMessage("d"); throw new InvalidOperationException("boom"); }
                if ((string)o == "d") last.Set();
            });

            Assert.True(queue.RegisterMessage("x"));
            Assert.True(started.WaitOne(5000));
            queue.RegisterMessage("a");
            queue.RegisterMessage("boom");
            queue.RegisterMessage("c");
            gate.Set();

            Assert.True(last.WaitOne(3000));
            lock (got) Assert.Equal(new object[] { "x", "a", "boom", "c", "d" }, got.ToArray());
            queue.Dispose();
        }
    }
}
