using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanvaria.Common.Logging;
using Lanvaria.Common.ResourceManagement;
using Lanvaria.Common.Serialization.JSON;
using Lanvaria.Common.Threading;
using Lanvaria.Common.Utils;
using Xunit;

// The libraries keep process-wide state (the thread pool, the web server singleton), so the
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanvariaLibs.Tests
{
    public class CommonTests
    {
        [Fact]
        public void FileLog_WritesDatedFile_AndOldLogsAreRemoved()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lvlog_" + Guid.NewGuid().ToString("N"));
            try
            {
                FileLog log = new FileLog();
                log.Create(dir, "test");
                log.Write("hello {0}", 42);
                log.Close();

                string file = Path.Combine(dir, "test_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                Assert.Contains("hello 42", File.ReadAllText(file));

                string olddir = Path.Combine(dir, "old");
                Directory.CreateDirectory(olddir);
                string old = Path.Combine(olddir, "test_2000-01-01.log");
                File.WriteAllText(old, "old");
                File.SetCreationTime(old, DateTime.Now.AddDays(-10));
                File.SetLastWriteTime(old, DateTime.Now.AddDays(-10));

                FileLog.DeleteOldLogs(dir, 3);

                Assert.True(File.Exists(file));
                Assert.False(File.Exists(old));
                Assert.False(Directory.Exists(olddir));
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        [Fact]
        public void LogWithPrefix_WritesMessageWithBracesVerbatim()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lvlog_" + Guid.NewGuid().ToString("N"));
            try
            {
                FileLog log = new FileLog();
                log.Create(dir, "test");
                new LogWithPrefix(log, "sip").Write("body {\"a\":1}");
                log.Close();

                string file = Path.Combine(dir, "test_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                Assert.Contains("('sip')   body {\"a\":1}", File.ReadAllText(file));
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        [Fact]
        public void ThreadedQueue_HandsEveryItemToTheInvokerInOrder()
        {
            List<object> got = new List<object>();
            CountdownEvent done = new CountdownEvent(3);
            ThreadedQueue queue = new ThreadedQueue(o => { lock (got) got.Add(o); done.Signal(); });

            Assert.True(queue.RegisterMessage("a"));
            Assert.True(queue.RegisterMessage("b"));
            Assert.True(queue.RegisterMessage("c"));

            Assert.True(done.Wait(5000));
            Assert.Equal(new object[] { "a", "b", "c" }, got.ToArray());
            queue.Dispose();
            Assert.False(queue.RegisterMessage("d"));
        }

        [Fact]
        public async Task Actor_RunsPostedWorkOneAtATime()
        {
            Actor actor = new Actor();
            int running = 0, overlaps = 0;
            List<Task<int>> tasks = new List<Task<int>>();
            for (int i = 0; i < 20; i++)
            {
                int n = i;
                tasks.Add(actor.Post(() =>
                {
                    if (Interlocked.Increment(ref running) > 1) Interlocked.Increment(ref overlaps);
                    Thread.Sleep(2);
                    Interlocked.Decrement(ref running);
                    return n * n;
                }));
            }
            int[] results = await Task.WhenAll(tasks);
            Assert.Equal(0, overlaps);
            Assert.Equal(Enumerable.Range(0, 20).Select(n => n * n), results);
        }

        [Fact]
        public async Task Actor_FaultsTheTaskOfAnAsyncDelegateThatThrowsOrReturnsNoTask()
        {
            Actor actor = new Actor();
            Func<Task> throws = () => { throw new InvalidOperationException("x"); };
            Func<Task<int>> returnsNoTask = () => null;
            Task[] tasks = { actor.Post(throws), actor.Post(returnsNoTask) };
            foreach (Task task in tasks)
            {
                Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
                Assert.True(task.IsFaulted);
            }
            Assert.IsType<InvalidOperationException>(tasks[0].Exception.InnerException);
        }

        [Fact]
        public void Json_ParsesNestedText_KeepsRepeatedNames_AndWritesItBack()
        {
            string text = "{\"a\": 1.5, \"list\": [true, null, \"q\\\"\\u0041\"], \"o\": {\"k\": \"v\"}, \"a\": 2}";
            JsonObject obj = JsonValue.FromString(text) as JsonObject;
            Assert.NotNull(obj);
            Assert.Equal(1.5, ((JsonNumber)obj.GetValue("a")).Value);
            Assert.Equal(2, obj.Value.Count(p => p.Key.Value == "a"));
            JsonArray list = (JsonArray)obj.GetValue("list");
            Assert.True(((JsonBool)list.Value[0]).Value);
            Assert.Null(list.Value[1]);
            Assert.Equal("q\"A", ((JsonString)list.Value[2]).Value);
            Assert.Equal("v", ((JsonString)((JsonObject)obj.GetValue("o")).GetValue("k")).Value);

            JsonObject again = (JsonObject)JsonValue.FromString(obj.ToHumanReadableString(1));
            Assert.Equal(obj.ToString(), again.ToString());

            Assert.Null(JsonValue.FromString("{\"a\": }"));
            Assert.Null(JsonValue.FromString("[1, 2] trailing"));
        }
    
        [Fact]
        public void ResourcePoolThreads_RunJobs_AndReuseAnIdleWorker()
        {
            int first = 0, second = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            ResourcePool.Instance.ThreadPool.StartThread(new Action(() => { first = Thread.CurrentThread.ManagedThreadId; done.Set(); }), null);
            Assert.True(done.WaitOne(5000));
            Thread.Sleep(200); // the worker parks itself back in the pool

            done.Reset();
            ResourcePool.Instance.ThreadPool.BeginInvoke(new Action<int>(n => { second = Thread.CurrentThread.ManagedThreadId * n; done.Set(); }), 1);
            Assert.True(done.WaitOne(5000));
            Assert.Equal(first, second);
        }
    }
}
