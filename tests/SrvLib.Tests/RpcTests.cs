using System;
using System.Threading;
using lanvaria.Tcp;
using Xunit;

namespace SrvLib.Tests
{
	/// <summary>
	/// The server's handler: its public methods are called by name from the far side.
	/// </summary>
	public class RpcServerHandler
	{
		public static ManualResetEvent OneWayDone = new ManualResetEvent(false);
		public static string OneWayText;

		public int Add(int a, int b) { return a + b; }

		public string Split(string text, ref int count, out string first)
		{
			string[] parts = text.Split(',');
			count += parts.Length;
			first = parts[0];
			return parts[parts.Length - 1];
		}

		public void Fail(string why) { throw new InvalidOperationException(why); }

		public void Note(string text)
		{
			OneWayText = text;
			OneWayDone.Set();
		}
	}

	/// <summary>
	/// The client's callback object, which the server calls back.
	/// </summary>
	public class RpcClientCallback
	{
		public string Hello(string who) { return "hello " + who; }
	}

	public class RpcTests : IDisposable
	{
		private readonly TcpSocketProtocol m_Server = new TcpSocketProtocol();
		private readonly TcpSocketProtocol m_Client = new TcpSocketProtocol();
		private readonly COkTcpConnection m_Conn;
		private COkTcpConnection m_ServerSide;

		public RpcTests()
		{
			ManualResetEvent established = new ManualResetEvent(false);
			m_Server.ListenerPort = Loopback.FreePort();
			m_Server.QueryHandlerObject = new RpcServerHandler();
			m_Server.ConnectionEstablished += (p, c) => { m_ServerSide = c; established.Set(); };
			m_Server.StartListener();
			m_Conn = Loopback.Retry(() => m_Client.ConnectToServer("127.0.0.1", m_Server.ListenerPort, new RpcClientCallback()));
			Assert.NotNull(m_Conn);
			Assert.True(established.WaitOne(10000));
		}

		public void Dispose()
		{
			m_Client.StopConnection(m_Conn);
			m_Server.StopListener();
		}

		[Fact]
		public void CallReturnsResultAndRefOutValues()
		{
			Assert.Equal(5, m_Client.ExecRemoteMethod("Add", new object[] { 2, 3 }, m_Conn));

			object[] args = new object[] { "a,b,c", 10, null };
			object res = m_Client.ExecRemoteMethod("Split", args, m_Conn);
			Assert.Equal("c", res);
			Assert.Equal(13, args[1]);
			Assert.Equal("a", args[2]);
		}

		[Fact]
		public void FarSideExceptionComesBack()
		{
			Exception ex = Assert.ThrowsAny<Exception>(() => m_Client.ExecRemoteMethod("Fail", new object[] { "no way" }, m_Conn));
			Assert.Contains("no way", ex.ToString());
		}

		[Fact]
		public void OneWayCallRuns()
		{
			RpcServerHandler.OneWayDone.Reset();
			m_Client.ExecRemoteMethod_OneWay("Note", new object[] { "one way" }, m_Conn);
			Assert.True(RpcServerHandler.OneWayDone.WaitOne(10000));
			Assert.Equal("one way", RpcServerHandler.OneWayText);
		}

		[Fact]
		public void ServerCallsClientCallback()
		{
			Assert.Equal("hello server", m_Server.ExecRemoteMethod("Hello", new object[] { "server" }, m_ServerSide));
		}
	}
}
