using System;
using System.Threading;
using galriTra;
using lanvaria.Objects;
using lanvaria.Service;
using Xunit;

namespace ClientLink.Tests
{
	/// <summary>
	/// Server events through the client's own receiver (016 SrvCallback), both ways it takes them.
	/// </summary>
	public class CallbackTests : IDisposable
	{
		private readonly ServerFixture m_Server = new ServerFixture();
		private readonly ManualResetEvent m_Got = new ManualResetEvent(false);
		private object[] m_Args;

		public void Dispose()
		{
			ClientStatic.SetClientProvider(null);
			m_Server.Dispose();
		}

		private void OnStatus(object[] args)
		{
			m_Args = args;
			m_Got.Set();
		}

		private void SecondClientLogsIn()
		{
			SCProvider_B b = m_Server.LoggedIn("petrova", "4321", false);
			b.Disconnect();
		}

		[Fact]
		public void ServerEvent_ReachesHandler_ByPolling()
		{
			ClientStatic.SetClientProvider(m_Server.LoggedIn("admin", "admin", false));
			SrvCallback cb = new SrvCallback();
			cb.HandleEvent(EMessageFromServerToClient.UserStatusChanged, OnStatus);
			cb.Start();
			SecondClientLogsIn();
			Assert.True(m_Got.WaitOne(5000));
			Assert.Equal(EUserState.Ready, m_Args[1]);
			cb.Exit();
		}

		[Fact]
		public void ServerEvent_ReachesHandler_ByDirectEventing()
		{
			ClientStatic.SetClientProvider(m_Server.LoggedIn("admin", "admin", true));
			SrvCallback cb = new SrvCallback();
			cb.Reattach();
			cb.Start();
			cb.HandleEvent(EMessageFromServerToClient.UserStatusChanged, OnStatus);
			SecondClientLogsIn();
			Assert.True(m_Got.WaitOne(5000));
			Assert.Equal(EUserState.Ready, m_Args[1]);
			cb.Exit();
		}

		[Fact]
		public void ServerEvent_ReachesHandler_ByPolling_AfterExitAndStart()
		{
			ClientStatic.SetClientProvider(m_Server.LoggedIn("admin", "admin", false));
			SrvCallback cb = new SrvCallback();
			cb.HandleEvent(EMessageFromServerToClient.UserStatusChanged, OnStatus);
			cb.Start();
			Thread.Sleep(500);
			cb.Exit();
			cb.Start();
			SecondClientLogsIn();
			Assert.True(m_Got.WaitOne(5000));
			cb.Exit();
		}

		[Fact]
		public void ServerEvent_ReachesHandler_ByDirectEventing_AfterExitAndStart()
		{
			ClientStatic.SetClientProvider(m_Server.LoggedIn("admin", "admin", true));
			SrvCallback cb = new SrvCallback();
			cb.Reattach();
			cb.Start();
			cb.HandleEvent(EMessageFromServerToClient.UserStatusChanged, OnStatus);
			cb.Exit();
			SecondClientLogsIn();          // arrives while stopped: kept for the next start
			Thread.Sleep(1000);
			Assert.False(m_Got.WaitOne(0));
			cb.Start();
			m_Server.LoggedIn("ivanov", "1234", false).Disconnect();
			Assert.True(m_Got.WaitOne(5000));
			cb.Exit();
		}
	}
}
