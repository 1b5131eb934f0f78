using System;
using System.IO;
using System.Net.Sockets;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Tcp;
using lanvaria.Tcp.Binary;
using Xunit;

namespace ClientLink.Tests
{
	/// <summary>
	/// The client's provider (SCProvider_B) against the server stand-in on 127.0.0.1.
	/// </summary>
	public class ClientLinkTests : IDisposable
	{
		private readonly ServerFixture m_Server = new ServerFixture();

		public void Dispose()
		{
			m_Server.Dispose();
		}

		private SCProvider_B LoggedIn(string login, string password, bool direct)
		{
			return m_Server.LoggedIn(login, password, direct);
		}

		[Fact]
		public void Login_ReturnsUserAndWorkplace_RefusesWrongPasswordAndEmptyLogin_LogsOff()
		{
			SCProvider_B cp = new SCProvider_B("127.0.0.1", m_Server.Port, false);
			CUser user = null;
			CWorkPlace wp = null;
			LoginData ld = null;

			Assert.Equal(1, cp.Login(ELoginMode.Lanvaria, "ivanov", "wrong", "", "t1", ref user, ref wp, ref ld));
			Assert.Equal(2, cp.Login(ELoginMode.Lanvaria, "", "", "", "t1", ref user, ref wp, ref ld));
			Assert.Null(user);

			Assert.Equal(0, cp.Login(ELoginMode.Lanvaria, "ivanov", "1234", "", "t1", ref user, ref wp, ref ld));
			Assert.Equal("Ivan Ivanov", user.Name);
			Assert.True(user.RightIsSet("MiniWP"));
			Assert.Equal("Operators", user.ParentGroup.Name);
			Assert.Equal(EWorkPlaceType.SIPPhone, wp.ChildItems[0].WPType);
			Assert.Equal("101", ld.SipUser);

			cp.Logoff();
			Assert.Throws<InvalidOperationException>(() => cp.Info_GetAllUsersGS());
			cp.Disconnect();
		}

		[Fact]
		public void ConnectionLost_IsSocketException_AndNextCallAfterRestartGoesOn()
		{
			SCProvider_B a = LoggedIn("ivanov", "1234", false);
			m_Server.Server.Stop();
			Assert.Throws<SocketException>(() => a.Callback_GetMessage());
			Assert.Throws<SocketException>(() => a.Info_GetAllUsersGS());

			m_Server.Start();
			// The provider connects again and repeats its login, so the session goes on.
			Assert.Equal(4, a.Info_GetAllUsersGS().Count);
			a.Disconnect();
		}

		/// <summary>A server whose handler fails with the transport's own exception, as a failed push to another client does.</summary>
		public class FailingHandler
		{
			public string AfterLoginMsg() { throw new BinaryTcpException("Sock error while sending"); }
		}

		[Fact]
		public void TransportErrorThrownOnTheServer_IsNoLostConnection()
		{
			TcpSocketProtocol srv = new TcpSocketProtocol() { FilterTargetInvocationException = true, QueryHandlerObject = new FailingHandler() };
			srv.IpInterface = System.Net.IPAddress.Loopback;
			srv.ListenerPort = m_Server.Port;
			m_Server.Server.Stop();
			srv.StartListener();
			try
			{
				SCProvider_B cp = new SCProvider_B("127.0.0.1", m_Server.Port, false);
				for (int i = 0; i < 50 && !cp.IsConnected; i++, System.Threading.Thread.Sleep(100))
					try { cp.PingAsync(); } catch (SocketException) { }
				Assert.Equal("Sock error while sending", Assert.Throws<BinaryTcpException>(() => cp.AfterLoginMsg()).Message);
				Assert.True(cp.IsConnected);
				cp.Disconnect();
			}
			finally
			{
				srv.StopListener();
			}
		}

		[Fact]
		public void ADroppedDirectEventingClient_IsClosed_AndTheOthersGoOnLoggingInAndOff()
		{
			SCProvider_B watcher = LoggedIn("admin", "admin", false);
			watcher.Callback_HandleEvent(EMessageFromServerToClient.UserStatusChanged);
			SCProvider_B dropped = LoggedIn("ivanov", "1234", true);
			dropped.Callback_HandleEvent(EMessageFromServerToClient.UserStatusChanged);
			dropped.PingAsync();
			// Its connection goes without a logoff.
			dropped.Disconnect();
			for (int i = 0; i < 3; i++)
			{
				SCProvider_B other = LoggedIn("petrova", "4321", false);
				other.Logoff();
				other.Disconnect();
			}
			Guid ivanov = m_Server.Server.FindUser("ivanov").User.ID;
			// The others were told that the dropped user went offline.
			bool offline = false;
			for (object[] ev; (EMessageFromServerToClient)(ev = (object[])watcher.Callback_GetMessage())[0] != EMessageFromServerToClient.Ping; )
				offline |= ((object[])ev[2])[0].Equals(ivanov) && ((object[])ev[2])[1].Equals(EUserState.Disconnected);
			Assert.True(offline);
			watcher.Disconnect();
		}

		[Fact]
		public void ServerFailure_IsThrownOnClient()
		{
			SCProvider_B a = LoggedIn("ivanov", "1234", false);
			Assert.Throws<DirectoryNotFoundException>(() => a.HDD_GetFiles("/no/such/dir", "*"));
			// The connection stays usable after a failed call.
			Assert.Equal("Anna Petrova", a.Messaging_GetUserName(a.Info_GetAllUsersGS().Find(g => g.Name == "Anna Petrova").Id));
			a.Disconnect();
		}
	}
}
