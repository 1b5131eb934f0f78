// Stand-in for the product's telephony server, which is not part of the repository. It answers the
// client (lanvaria.Service.SCProvider_B) over the project's own OKTCP transport
// (lanvaria.Tcp.TcpSocketProtocol) and keeps users, groups and sessions in memory, loaded at start
// from a plain data file. It drives no telephony, holds no licence and makes no key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Tcp;
using lanvaria.Tcp.Binary;

namespace lanvaria.ServerStandIn
{
	/// <summary>
	/// The server: listener, the loaded users and groups, and the sessions of the logged-in clients.
	/// Each accepted connection gets its own ClientHandler.
	/// </summary>
	public partial class StandInServer : ITcpConnectionFabrique
	{
		private readonly TcpSocketProtocol m_Tcp = new TcpSocketProtocol();
		private readonly object m_Lock = new object();
		private readonly Dictionary<string, UserRecord> m_Users = new Dictionary<string, UserRecord>(StringComparer.OrdinalIgnoreCase);
		private readonly List<CUserGroup> m_Groups = new List<CUserGroup>();
		private readonly List<Session> m_Sessions = new List<Session>();
		private Session m_LicenseEditor;

		public StandInServer(string datafile, int pollwaitms)
		{
			PollWaitMs = pollwaitms;
			LiveUpdateDirectory = Path.Combine(LanvariaApp.StartupDirectory, "ServerLiveUpdate");
			Load(datafile);
			m_Tcp.FilterTargetInvocationException = true;
			m_Tcp.QueryHandlerObject = this;
		}

		public int PollWaitMs { get; private set; }
		/// <summary>The folder whose files the clients are updated with.</summary>
		public string LiveUpdateDirectory { get; set; }
		/// <summary>The server's work folder, where the files clients send are kept (its own, as installed).</summary>
		public string WorkDirectory { get; set; } = LanvariaApp.WorkDirectory;
		public TcpSocketProtocol Protocol { get { return m_Tcp; } }

		public void Start(IPAddress address, ushort port)
		{
			WriteRecords();
			m_Tcp.IpInterface = address;
			m_Tcp.ListenerPort = port;
			m_Tcp.StartListener();
		}

		/// <summary>Stops listening and closes every client connection.</summary>
		public void Stop()
		{
			m_Tcp.StopListener();
			foreach (COkTcpConnection conn in m_Tcp.GetConnections().ToArray())
				m_Tcp.StopConnection(conn);
		}

		public ITcpConnectionHandler CreateObject(int hashcode, IPEndPoint ep)
		{
			return new ClientHandler(this);
		}

		#region data
		/// <summary>A user as the data file gives it: the account and its password.</summary>
		public class UserRecord
		{
			public CUser User;
			public string Password;
			public string Number;
		}

		private void Load(string datafile)
		{
			foreach (string raw in File.ReadAllLines(datafile))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				string[] f = line.Split('|');
				switch (f[0])
				{
					case "group":
						m_Groups.Add(new CUserGroup() { ID = IdOf("group:" + f[1]), Name = f[1] });
						break;
					case "user":
						CUser u = new CUser();
						u.ID = IdOf("user:" + f[1]);
						u.Login = f[1];
						u.Name = f[3];
						u.UserType = (EUserType)Enum.Parse(typeof(EUserType), f[4]);
						u.ParentGroup = m_Groups.Find(g => g.Name == f[5]);
						u.ParentGroupID = u.ParentGroup == null ? Guid.Empty : u.ParentGroup.ID;
						u.Rights = new ArrayList(f[7].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
						m_Users[u.Login] = new UserRecord() { User = u, Password = f[2], Number = f[6] };
						break;
					case "ccproject": case "cctask": case "cccall": case "cctalkresult": LoadCallCenter(f); break;
					case "privilege":
						LoadPrivilege(f);
						break;
					case "call": case "notify": case "mobilecall": LoadOffice(f); break;
					case "extline": case "intline": case "setting": case "linestate": case "svcscript": case "halsetting": LoadAdmin(f); break;
					case "role": LoadRole(f); break;
					case "ccoperator": case "ccstate": case "ccindex": case "ccindexcustom": case "ccqueue": case "cctalk": case "ccabonentstate": case "ccabonents": LoadCallCenterOperators(f); break;
					default:
						throw new InvalidDataException("Unknown record in " + datafile + ": " + line);
				}
			}
		}

		/// <summary>A stable id for a name, so ids stay the same from one start to the next.</summary>
		private static Guid IdOf(string name)
		{
			using (MD5 md5 = MD5.Create())
				return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
		}

		public UserRecord FindUser(string login)
		{
			UserRecord r;
			return m_Users.TryGetValue(login, out r) ? r : null;
		}

		public UserRecord FindUser(Guid id)
		{
			foreach (UserRecord r in m_Users.Values)
				if (r.User.ID == id) return r;
			return null;
		}

		public GuidStringItemCollection GetUsers()
		{
			GuidStringItemCollection res = new GuidStringItemCollection();
			foreach (UserRecord r in m_Users.Values)
				res.Add(new CGuidString(r.User.ID, r.User.NonEmptyName));
			return res;
		}

		public CWorkPlace WorkPlaceOf(UserRecord r)
		{
			CWorkPlace wp = new CWorkPlace() { Id = IdOf("wp:" + r.User.Login), Name = r.Number, Number = r.Number };
			wp.ChildItems.Add(new CWorkPlace() { Id = IdOf("phone:" + r.Number), Name = r.Number, Number = r.Number, WPType = EWorkPlaceType.SIPPhone });
			return wp;
		}
		#endregion

		#region sessions
		/// <summary>
		/// The session of a user at a terminal. A new login from the same user and terminal (for
		/// example after a lost connection) goes on with the same session and its queued events.
		/// </summary>
		public Session OpenSession(UserRecord r, string terminal, ClientHandler handler)
		{
			Session s;
			bool wasonline;
			lock (m_Lock)
			{
				wasonline = m_Sessions.Exists(x => x.User.ID == r.User.ID);
				s = m_Sessions.Find(x => x.User.ID == r.User.ID && x.Terminal == terminal);
				if (s == null)
				{
					s = new Session(r.User, terminal);
					m_Sessions.Add(s);
				}
				s.Handler = handler;
			}
			if (!wasonline)
				RaiseEvent(EMessageFromServerToClient.UserStatusChanged, new object[] { r.User.ID, EUserState.Ready }, s);
			return s;
		}

		/// <summary>Whether a user has accepted the licence agreement (kept while the server runs).</summary>
		public bool LicenseAgreed { get; set; }

		/// <summary>Gives the licence edit lock to s if it is free; returns the session that holds it.</summary>
		public Session TakeLicenseEdit(Session s)
		{
			lock (m_Lock)
			{
				if (m_LicenseEditor == null || !m_Sessions.Contains(m_LicenseEditor)) m_LicenseEditor = s;
				return m_LicenseEditor;
			}
		}

		public void ReleaseLicenseEdit(Session s)
		{
			lock (m_Lock)
			{
				if (m_LicenseEditor == s) m_LicenseEditor = null;
			}
		}

		public void CloseSession(Session s)
		{
			bool stillonline, removed;
			lock (m_Lock)
			{
				removed = m_Sessions.Remove(s);
				stillonline = m_Sessions.Exists(x => x.User.ID == s.User.ID);
			}
			s.Close();
			if (removed && !stillonline)
				RaiseEvent(EMessageFromServerToClient.UserStatusChanged, new object[] { s.User.ID, EUserState.Disconnected }, s);
		}

		/// <summary>
		/// Sends an event to every session that handles its type, except the one given: pushed at
		/// once to a direct-eventing client, else queued for its Callback_GetMessage.
		/// </summary>
		public void RaiseEvent(EMessageFromServerToClient cmd, object[] args, Session except)
		{
			Session[] sessions;
			lock (m_Lock) sessions = m_Sessions.ToArray();
			foreach (Session s in sessions)
				if (s != except) s.Post(cmd, args);
		}

		public void Push(ClientHandler handler, object[] message)
		{
			COkTcpConnection conn = handler.Connection;
			if (conn != null)
				m_Tcp.ExecRemoteMethod_OneWay("OnServerEvent", new object[] { message }, conn);
		}
		#endregion
	}

	/// <summary>
	/// What the server keeps for a logged-in client: the event types it handles and its numbered
	/// events, queued until Callback_GetMessage takes them or pushed with direct eventing.
	/// </summary>
	public class Session
	{
		private readonly Queue<object[]> m_Queue = new Queue<object[]>();
		private readonly HashSet<EMessageFromServerToClient> m_Handled = new HashSet<EMessageFromServerToClient>();
		private readonly AutoResetEvent m_Arrived = new AutoResetEvent(false);
		private uint m_Sequence;
		private bool m_Closed;
		private bool m_Exit;

		public Session(CUser user, string terminal)
		{
			User = user;
			Terminal = terminal;
		}

		public CUser User { get; private set; }
		public string Terminal { get; private set; }
		public ClientHandler Handler { get; set; }
		public bool DirectEventing { get; set; }

		public void Handle(EMessageFromServerToClient type, bool handle)
		{
			lock (m_Queue)
			{
				if (handle) m_Handled.Add(type);
				else m_Handled.Remove(type);
			}
		}

		/// <summary>Numbers a handled event and queues it; a direct-eventing client gets the queue pushed.</summary>
		public void Post(EMessageFromServerToClient cmd, object[] args)
		{
			lock (m_Queue)
			{
				if (m_Closed || !m_Handled.Contains(cmd)) return;
				m_Queue.Enqueue(new object[] { cmd, ++m_Sequence, args });
			}
			m_Arrived.Set();
			if (DirectEventing) Flush();
		}

		/// <summary>Pushes what is queued to a direct-eventing client; a session whose connection is gone is closed.</summary>
		public void Flush()
		{
			ClientHandler h = Handler;
			if (h == null) return;
			while (true)
			{
				object[] msg;
				lock (m_Queue)
				{
					if (m_Queue.Count == 0) return;
					msg = m_Queue.Dequeue();
				}
				try
				{
					h.Server.Push(h, msg);
				}
				catch (Exception ex) when (ex is BinaryTcpException || ex is System.Net.Sockets.SocketException || ex is ObjectDisposedException)
				{
					h.Server.CloseSession(this);
					return;
				}
			}
		}

		/// <summary>
		/// The next event, waiting up to waitms for one; with none, a Ping, so the client learns
		/// the server is there.
		/// </summary>
		public object[] Take(int waitms)
		{
			for (int pass = 0; pass < 2; pass++)
			{
				lock (m_Queue)
				{
					if (m_Exit)
					{
						m_Exit = false;
						return new object[] { EMessageFromServerToClient.ExitCallback, ++m_Sequence, new object[0] };
					}
					if (m_Queue.Count > 0) return m_Queue.Dequeue();
					if (m_Closed || pass == 1) return new object[] { EMessageFromServerToClient.Ping, ++m_Sequence, new object[0] };
				}
				m_Arrived.WaitOne(waitms);
			}
			return null;
		}

		/// <summary>The client stops taking events: a waiting Callback_GetMessage ends with ExitCallback.</summary>
		public void Exit()
		{
			lock (m_Queue) m_Exit = true;
			m_Arrived.Set();
		}

		public void Close()
		{
			lock (m_Queue) m_Closed = true;
			m_Arrived.Set();
		}
	}
}
