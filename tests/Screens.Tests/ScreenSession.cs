using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using galriTra;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.ServerStandIn;
using lanvaria.Service;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Screens.Tests
{
	/// <summary>
	/// A client session against the server stand-in on 127.0.0.1, as the start makes it behind the
	/// licence steps: the screen tests log in, open the main window and show a screen by its right.
	/// </summary>
	public abstract class ScreenSession : IDisposable
	{
		private const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
		private readonly ushort m_Port = FreePort();
		private readonly string m_Config = Path.Combine(Path.GetTempPath(), "screens-" + Guid.NewGuid().ToString("N") + ".config");
		private static readonly System.Collections.Generic.List<System.Windows.Forms.Timer> s_Timers = new System.Collections.Generic.List<System.Windows.Forms.Timer>();
		protected StandInServer Server;
		protected lanvariaMainForm MainForm;

		static ScreenSession()
		{
			// As the client's start does (LoginForm): an exception in a window's event is logged and
			// noticed, not shown in a dialog that nobody closes.
			Application.ThreadException += (ThreadExceptionEventHandler)Delegate.CreateDelegate(typeof(ThreadExceptionEventHandler),
				typeof(LoginForm).GetMethod("Application_ThreadException", Any));
		}

		protected ScreenSession()
		{
			Server = StartServer();
			File.WriteAllText(m_Config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
				+ "<add key=\"NetConnectionName\" value=\"test\" />"
				+ "<add key=\"LogicServerAddress\" value=\"127.0.0.1\" />"
				+ "<add key=\"LogicServerPort\" value=\"" + m_Port + "\" />"
				+ "<add key=\"PingPeriod\" value=\"1\" />"
				+ "<add key=\"BaseServerCheckPeriod\" value=\"1\" />"
				+ "<add key=\"ProcessPriority\" value=\"0\" />"
				+ "</appSettings></configuration>");
			AppConfiguration.Init(m_Config);
			ClientStatic.TerminalAddress = "screens-" + Guid.NewGuid().ToString("N");
			ClientStatic.Init();
			Set("PingThread", null);
			Set("ProviderThread", null);
			Set("ConnectionIdx", 0);
			Set("m_WaitBaseSrvEvent", null);
			Set("m_LoggedIn", false);
			Set("m_ServerLost", false);
			ClientStatic.MainForm = null;
			((ManualResetEvent)Get("StopPingEvent")).Reset();
		}

		public virtual void Dispose()
		{
			foreach (System.Windows.Forms.Timer t in s_Timers) t.Dispose();
			s_Timers.Clear();
			if (MainForm != null && !MainForm.IsDisposed) MainForm.Dispose();
			Set("m_FinishCPThread", true);
			Set("m_FinishPingThread", true);
			((ManualResetEvent)Get("StopPingEvent")).Set();
			foreach (string t in new[] { "ProviderThread", "PingThread" })
				if (Get(t) != null) ((Thread)Get(t)).Join(5000);
			ClientStatic.Notify.Stop();
			ClientStatic.ExitCallback();
			ClientStatic.SetClientProvider(null);
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\lanvaria\" + ClientStatic.TerminalAddress, false);
			Server.Stop();
			Directory.Delete(Server.WorkDirectory, true);
			AppConfiguration.Init();
			File.Delete(m_Config);
		}

		private StandInServer StartServer()
		{
			StandInServer s = new StandInServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lanvaria.ServerStandIn.data.txt"), 300);
			// The client works in its own folder (the tests' bin, as installed), the stand-in in another.
			s.WorkDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "screens-server-" + Guid.NewGuid().ToString("N"))).FullName;
			s.Start(IPAddress.Loopback, m_Port);
			Pump(delegate
			{
				try { using (TcpClient probe = new TcpClient()) probe.Connect(IPAddress.Loopback, m_Port); return true; }
				catch (SocketException) { return false; }
			}, 5000);
			return s;
		}

		private static ushort FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			ushort port = (ushort)((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		private static object Get(string field) { return typeof(LoginForm).GetField(field, Any).GetValue(null); }
		private static void Set(string field, object value) { typeof(LoginForm).GetField(field, Any).SetValue(null, value); }
		private static object Call(object target, string method, params object[] args) { return typeof(LoginForm).GetMethod(method, Any).Invoke(target, args); }

		/// <summary>A 50 ms timer for answering a dialog the test expects; stopped when the test ends, so it answers no later test's dialog.</summary>
		protected static System.Windows.Forms.Timer NewTimer()
		{
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer() { Interval = 50 };
			s_Timers.Add(t);
			return t;
		}

		/// <summary>Runs the window messages until done or ms have passed.</summary>
		protected static bool Pump(Func<bool> done, int ms)
		{
			int start = Environment.TickCount;
			while (!done())
			{
				if (Environment.TickCount - start > ms) return false;
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}

		/// <summary>Connects as the start does and logs in (behind the login window).</summary>
		protected static void LogIn(string login, string password)
		{
			// As the start does, on the window thread (the test's) before it connects.
			ClientStatic.Notify.Start();
			if (Get("ProviderThread") == null) Call(null, "StartProviderThread");
			object[] args = { ELoginMode.Lanvaria, login, new[] { password }, "", false, null };
			Assert.Equal(0, Call(null, "LoginToServer", args));
		}

		/// <summary>Logs in as admin (unless logged in), opens the main window and shows the screen of this right.</summary>
		protected Control Open(ERoleRights right)
		{
			if (ClientStatic.User == null) LogIn("admin", "admin");
			if (MainForm == null || MainForm.IsDisposed)
			{
				MainForm = new lanvariaMainForm();
				ClientStatic.MainForm = MainForm;
				MainForm.Show();
			}
			ScreenPlaces.Place p = MainForm.ScreenPlaces.ShownPlaces.First(x => x.Right == right);
			MainForm.ScreenPlaces.ShowPlace(p);
			Application.DoEvents();
			Assert.NotNull(MainForm.ScreenPlaces.CurrentScreen);
			return MainForm.ScreenPlaces.CurrentScreen;
		}

		/// <summary>A non-public field of a screen or page, read by name.</summary>
		protected static T Field<T>(object target, string name)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Any);
				if (f != null) return (T)f.GetValue(target);
			}
			throw new MissingFieldException(target.GetType().Name, name);
		}

		/// <summary>Runs a non-public method of a screen or page (an event handler, say) by name.</summary>
		protected static object Invoke(object target, string name, params object[] args)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, Any);
				if (m != null) return m.Invoke(target, args);
			}
			throw new MissingMethodException(target.GetType().Name, name);
		}
	}
}
