using System;
using System.Collections;
using System.IO;
using System.Threading;
using lanvaria.Classes;
using lanvaria.LogServer.Object;
using lanvaria.Objects;
using lanvaria.Service;
using Xunit;

namespace SrvLib.Tests
{
	public class CoreTests
	{
		private static string NewTempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "srvlib-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void AppConfigurationReadsSettingsFile()
		{
			using (TestSettings.Use("Answer", "42", "Name", "lanvaria"))
			{
				Assert.Equal("42", AppConfiguration.AppSettings["Answer"]);
				Assert.Equal("lanvaria", AppConfiguration.AppSettings.Get("Name", "x"));
				Assert.Equal("x", AppConfiguration.AppSettings.Get("Missing", "x"));
				Assert.True(AppConfiguration.UpdateValues(new Hashtable { { "Answer", "43" } }));
				Assert.Equal("43", AppConfiguration.AppSettings["Answer"]);
			}
		}

		[Fact]
		public void LangGivesTextsOfLanguageFile()
		{
			string dir = NewTempDir();
			string path = Path.Combine(dir, "LangEng.xml");
			File.WriteAllText(path,
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
				"<languagefile version=\"1\" lang=\"2\" language=\"English\">\n" +
				"<node name=\"test\"><item key=\"hello\" value=\"Hello\" /><node name=\"sub\"><item key=\"bye\" value=\"Bye\" /></node></node>\n" +
				"<node name=\"other\"><item key=\"x\" value=\"X\" /></node>\n" +
				"</languagefile>\n");
			try
			{
				Hashtable all = Lang.LoadFiltered("eng", path, null);
				Assert.True(Lang.Reload("eng", all));
				Assert.Equal("Hello", Lang.Get("test.hello", "def"));
				Assert.Equal("Bye", Lang.Get("Test.Sub.Bye", "def"));
				Assert.Equal("def", Lang.Get("test.none", "def"));

				Hashtable filtered = Lang.LoadFiltered("eng", path, new string[] { "other" });
				Assert.Equal("X", filtered["other.x"]);
				Assert.Null(filtered["test.hello"]);
			}
			finally
			{
				Lang.Clear();
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void LanvariaAppDirectoriesFollowSettings()
		{
			string dir = NewTempDir();
			try
			{
				LanvariaApp.SetApplicationName("SrvLibTests", "Tests");
				using (TestSettings.Use("WORK_ROOTDIR", dir))
				{
					AppConfiguration.ResetPaths();
					Assert.Equal(dir, LanvariaApp.WorkDirectory);
					Assert.Equal(Path.Combine(dir, "Temp"), LanvariaApp.TempDirectory);
					Assert.Equal(dir, AppConfiguration.StartupPath);
				}
				using (TestSettings.Use("WORK_ROOTDIR_TYPE", "3"))
				{
					AppConfiguration.ResetPaths();
					string expected = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lanvaria"), "Tests");
					Assert.Equal(expected, LanvariaApp.WorkDirectory);
				}
			}
			finally
			{
				AppConfiguration.ResetPaths();
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void LogObjectWritesLogFile()
		{
			string dir = NewTempDir();
			try
			{
				using (TestSettings.Use("WORK_ROOTDIR", dir))
				{
					AppConfiguration.ResetPaths();
					LogObject log = new LogObject();
					log.SetDirs("Log", "SrvLibTest", "slt_", "LOG_root", "LOG_srvlibtest", "LOGpref_srvlibtest");
					log.Write("tester", "first line");
					log.Write("tester", "second line");
					log.CloseLog();

					string file = Path.Combine(Path.Combine(Path.Combine(dir, "Log"), "SrvLibTest"), "slt_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
					Assert.True(File.Exists(file));
					string text = File.ReadAllText(file);
					Assert.Contains("tester - first line", text);
					Assert.Contains("tester - second line", text);
				}
			}
			finally
			{
				AppConfiguration.ResetPaths();
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void ThreadHelpersDoTheirWork()
		{
			// ResourceCounter starts a delegate with its parameters on a thread of its own.
			ManualResetEvent started = new ManualResetEvent(false);
			int threadid = 0;
			Action<int> work = n => { threadid = Thread.CurrentThread.ManagedThreadId + 0 * n; started.Set(); };
			Assert.NotNull(ResourceCounter.StartThread(work, 7));
			Assert.True(started.WaitOne(10000));
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, threadid);

			// ThreadedQueue hands every message to its handler, in order.
			ArrayList got = ArrayList.Synchronized(new ArrayList());
			AutoResetEvent gotall = new AutoResetEvent(false);
			ThreadedQueue q = new ThreadedQueue(m => { got.Add(m); if (got.Count == 3) gotall.Set(); });
			q.RegisterMessage("a");
			q.RegisterMessage("b");
			q.RegisterMessage("c");
			Assert.True(gotall.WaitOne(10000));
			Assert.Equal(new ArrayList { "a", "b", "c" }, got);
			q.Dispose();

			// GlobalTimer calls a timer once after its interval; a stopped timer never fires.
			object once = new object(), stopped = new object();
			ManualResetEvent fired = new ManualResetEvent(false);
			bool stoppedfired = false;
			GlobalTimer.StartTimer(stopped, 200, new Lanvaria.Common.Utils.MethodInvokerSimple(() => stoppedfired = true));
			Assert.True(GlobalTimer.StopTimer(stopped));
			GlobalTimer.StartTimer(once, 100, new Lanvaria.Common.Utils.MethodInvokerSimple(() => fired.Set()));
			Assert.True(fired.WaitOne(10000));
			Thread.Sleep(300);
			Assert.False(stoppedfired);

			// Without autostop a timer repeats until it is stopped.
			object owner = new object();
			int ticks = 0;
			GlobalTimer.StartTimer(owner, 50, new Lanvaria.Common.Utils.MethodInvokerSimple(() => Interlocked.Increment(ref ticks)), false);
			DateTime until = DateTime.Now.AddSeconds(5);
			while (Volatile.Read(ref ticks) < 3 && DateTime.Now < until) Thread.Sleep(10);
			Assert.True(Volatile.Read(ref ticks) >= 3);
			Assert.True(GlobalTimer.StopTimer(owner));
			Thread.Sleep(100);
			int after = Volatile.Read(ref ticks);
			Thread.Sleep(300);
			Assert.Equal(after, Volatile.Read(ref ticks));
		}

		[Fact]
		public void LangSkipsItemWithoutValue()
		{
			string dir = NewTempDir();
			string path = Path.Combine(dir, "LangEng.xml");
			File.WriteAllText(path,
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
				"<languagefile version=\"1\" lang=\"2\" language=\"English\">\n" +
				"<node name=\"test\"><item key=\"note\" /><item key=\"hello\" value=\"Hello\" /></node>\n" +
				"</languagefile>\n");
			try
			{
				Hashtable all = Lang.LoadFiltered("eng", path, null);
				Assert.NotNull(all);
				Assert.Equal("Hello", all["test.hello"]);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void UnGZipBytesKeepsAllData()
		{
			byte[] first = ZipLib.GZipBytes(System.Text.Encoding.ASCII.GetBytes("first part;"));
			byte[] second = ZipLib.GZipBytes(System.Text.Encoding.ASCII.GetBytes("second part"));
			byte[] both = new byte[first.Length + second.Length];
			first.CopyTo(both, 0);
			second.CopyTo(both, first.Length);

			byte[] res = ZipLib.UnGZipBytes(both);
			Assert.Equal("first part;second part", System.Text.Encoding.ASCII.GetString(res));
		}

		[Fact]
		public void ConsoleProcessClosesInputOfChild()
		{
			CStartProcessInfo start = new CStartProcessInfo();
			start.FilePath = "/bin/cat";
			start.IsRelativePath = false;
			start.Mode = CStartProcessInfo.EMode.HideWindow;
			start.ConsoleIO = CStartProcessInfo.EConsoleIO.InputOutput;
			start.ConsoleInput = "hello";
			CProcessWaitInfo info = new CProcessWaitInfo();
			Assert.True(ConsoleProcess.ExecProcess(start, info));
			try
			{
				Assert.True(info.WaitProcess.WaitForExit(10000));
			}
			finally
			{
				info.StopFlag = true;
				if (!info.WaitProcess.HasExited) { info.WaitProcess.Kill(); }
			}
		}
	}
}
