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

		private class EvalValues : ExpressionContext
		{
			public Hashtable Values = new Hashtable();
			public override object Get(string key) { return Values[key]; }
		}

		[Fact]
		public void EvalComputesSignsAfterOperatorsAndParentheses()
		{
			EvalValues ctx = new EvalValues();
			Assert.Equal(-6, Eval.Calculate("2*-3", ctx));
			Assert.Equal(3, Eval.Calculate("(5)-2", ctx));
			Assert.Equal(true, Eval.Calculate("2>-1", ctx));
			Assert.Equal(false, Eval.Calculate("!(1==1)", ctx));
		}

		[Fact]
		public void EvalTakesNullBesideBoolAsFalse()
		{
			EvalValues ctx = new EvalValues();
			ctx.Values["x"] = null;
			Assert.Equal(false, Eval.Calculate("true && [x]", ctx));
			Assert.Equal(true, Eval.Calculate("true || [x]", ctx));
		}

		[Fact]
		public void ParserXmlKeepsEmptyStringsAndItemsAfterNestedList()
		{
			ArrayList inner = new ArrayList { 1, 2 };
			ArrayList list = new ArrayList { inner, 3, "" };
			Hashtable hash = new Hashtable { { "empty", "" }, { "list", list } };
			Hashtable back = Assert.IsType<Hashtable>(ParserXML.Parse(ParserXML.GetString(hash, 1)));
			Assert.Equal("", back["empty"]);
			ArrayList backlist = Assert.IsType<ArrayList>(back["list"]);
			Assert.Equal(3, backlist.Count);
			Assert.Equal(2, Assert.IsType<ArrayList>(backlist[0]).Count);
			Assert.Equal(3, backlist[1]);
			Assert.Equal("", backlist[2]);
		}

		[Fact]
		public void ParserCsvStartsEachRowAfreshAndKeepsLastRow()
		{
			var rows = ParserCSV.Parse("a,b\r\n\r\nc,d\r\n", ",", "\r\n");
			Assert.Equal(3, rows.Count);
			Assert.Equal(new string[] { null }, rows[1].ToArray());
			Assert.Equal(new[] { "c", "d" }, rows[2].ToArray());
			var last = ParserCSV.Parse("a,b\r\nc", ",", "\r\n");
			Assert.Equal(2, last.Count);
			Assert.Equal(new[] { "c" }, last[1].ToArray());
			Assert.Equal(new[] { "c", "d" }, ParserCSV.Parse("a\r\nc,\"d\"", ",", "\r\n")[1].ToArray());
			Assert.Equal(new[] { "c", "" }, ParserCSV.Parse("a\r\nc,", ",", "\r\n")[1].ToArray());
		}

		private class NotComparable
		{
			private string m_Text;
			public NotComparable(string text) { m_Text = text; }
			public override string ToString() { return m_Text; }
		}

		[Fact]
		public void SortSwitchCollectionSortsItemsWithoutComparer()
		{
			SortSwitchCollection c = new SortSwitchCollection();
			c.Add(new NotComparable("b"));
			c.Add(new NotComparable("a"));
			c.Sorted = true;
			Assert.True(c.Sorted);
			Assert.Equal("a", c[0].ToString());
			Assert.Equal("b", c[1].ToString());
		}

		[Fact]
		public void CIntStringsWithSameIdFindEachOther()
		{
			Hashtable h = new Hashtable();
			h[new CIntString(5, "five")] = "x";
			Assert.True(h.ContainsKey(new CIntString(5, "")));
		}

		private class XmlHolder : CXmlSerializable
		{
			private string m_Text = "";
			public string Text { get { return m_Text; } set { m_Text = value; } }
		}

		[Fact]
		public void CXmlSerializableStreamReadsBack()
		{
			XmlHolder a = new XmlHolder { Text = "hello" };
			XmlHolder b = new XmlHolder();
			b.FromXml(a.ToXml());
			Assert.Equal("hello", b.Text);
		}

		[Fact]
		public void MailHeaderKeepsTextAroundEncodedWords()
		{
			Assert.Equal("Re: a b", lanvaria.Objects.Mail.MailStatic.DecodePrefixString("Re: =?ISO-8859-1?Q?a_b?="));
			Assert.Equal("a and b", lanvaria.Objects.Mail.MailStatic.DecodePrefixString("=?ISO-8859-1?Q?a?= and =?ISO-8859-1?Q?b?="));
		}

		[Fact]
		public void ZipLibUnzipsIntoRelativeFolder()
		{
			string src = NewTempDir();
			Directory.CreateDirectory(Path.Combine(src, "sub"));
			File.WriteAllText(Path.Combine(src, "sub", "f.txt"), "data");
			string zip = Path.Combine(NewTempDir(), "a.zip");
			string rel = "srvlib-unzip-" + Guid.NewGuid().ToString("N");
			try
			{
				ZipLib.Zip(zip, src);
				ZipLib.UnZip(zip, rel);
				Assert.Equal("data", File.ReadAllText(Path.Combine(rel, "sub", "f.txt")));
			}
			finally
			{
				if (Directory.Exists(rel)) Directory.Delete(rel, true);
			}
		}

		private class GenericStatics<T>
		{
			public static int Count = 1;
		}

		[Fact]
		public void MemorySizesAssemblyWithGenericStatics()
		{
			Assert.Equal(1, GenericStatics<int>.Count);
			Assert.True(Memory.GetAssemblyStaticSize(typeof(CoreTests).Assembly) >= 0);
		}

		[Fact]
		public void IcqMetaInfoLengthMatchesWrittenBytes()
		{
			lanvaria.Objects.ICQ2.IcqMetaInfoRequestSnac snac = new lanvaria.Objects.ICQ2.IcqMetaInfoRequestSnac(123456, lanvaria.Objects.ICQ2.IcqMetaInfoType.OfflineMessageRequest, new byte[] { 1, 2, 3 });
			int length = snac.GetByteLength();
			MemoryStream ms = new MemoryStream();
			snac.WriteBytes(ms);
			Assert.Equal(ms.Length, length);
		}
	}
}
