using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using lanvaria.LogServer;
using lanvaria.Objects;
using lanvaria.Tcp;
using lanvaria.Tcp.Binary;

namespace lanvaria.Service
{
	/// <summary>
	/// The client's provider of the telephony server over the project's OKTCP transport
	/// (TcpSocketProtocol). Each call runs the server handler's public method of the same name;
	/// ref and out values come back through the argument array, and an exception thrown on the
	/// server is thrown again here. A broken or refused connection is thrown as a SocketException,
	/// which is how the client notices that the server is lost; the next call connects again and
	/// repeats the last accepted login, so the session goes on once the server is back.
	/// With direct eventing the server pushes its events over the connection (ServerEvent) instead
	/// of answering Callback_GetMessage.
	/// </summary>
	public partial class SCProvider_B : ICPInternal, IClientUpdateProvider
	{
		private readonly TcpSocketProtocol m_Tcp = new TcpSocketProtocol();
		private readonly object m_ConnLock = new object();
		private readonly EventSink m_Sink;
		private readonly string m_Address;
		private readonly ushort m_Port;
		private readonly bool m_DirectEventing;
		private COkTcpConnection m_Conn;
		/// <summary>Arguments of the last accepted Login, sent again after a reconnect.</summary>
		private object[] m_LoginArgs;

		public SCProvider_B(string address, ushort port, bool directeventing)
		{
			m_Address = address;
			m_Port = port;
			m_DirectEventing = directeventing;
			m_Sink = new EventSink(this);
			m_Tcp.ConnectionClosed += OnConnectionClosed;
		}

		/// <summary>Server events pushed over the connection: object[] {command, sequence, args}.</summary>
		public event CommonHandler ServerEvent;

		public string Address { get { return m_Address; } }
		public ushort Port { get { return m_Port; } }

		public bool IsDirectEventing()
		{
			return m_DirectEventing;
		}

		/// <summary>Whether a connection to the server is open now.</summary>
		public bool IsConnected
		{
			get { lock (m_ConnLock) { return m_Conn != null; } }
		}

		/// <summary>
		/// Asks the server, without waiting, to deliver what it holds for this client; with direct
		/// eventing that pushes the queued events.
		/// </summary>
		public void PingAsync()
		{
			COkTcpConnection conn = GetConnection();
			try
			{
				m_Tcp.ExecRemoteMethod_OneWay("Ping", new object[0], conn);
			}
			catch (Exception ex) when (IsTransportFailure(ex))
			{
				throw Lost(conn, ex);
			}
		}

		/// <summary>The local address of the connection to the server.</summary>
		public IPAddress GetLocalIpAddress()
		{
			COkTcpConnection conn = GetConnection();
			IPEndPoint ep = conn.UnderlyingSocket.LocalEndPoint as IPEndPoint;
			return ep == null ? null : ep.Address;
		}

		/// <summary>Closes the connection; a later call opens a new one.</summary>
		public void Disconnect()
		{
			COkTcpConnection conn;
			lock (m_ConnLock)
			{
				conn = m_Conn;
				m_Conn = null;
				m_LoginArgs = null;
			}
			if (conn != null) m_Tcp.StopConnection(conn);
		}

		#region transport
		/// <summary>
		/// Runs the server's method with these arguments and returns its result; ref and out
		/// values are written back into args.
		/// </summary>
		protected object Exec(string method, object[] args)
		{
			COkTcpConnection conn = GetConnection();
			try
			{
				return m_Tcp.ExecRemoteMethod(method, args, conn);
			}
			catch (Exception ex) when (IsTransportFailure(ex))
			{
				throw Lost(conn, ex);
			}
		}

		/// <summary>
		/// The transport's own failures: a timeout or broken socket (BinaryTcpException), or a
		/// socket already closed under the call. An error the server sent back is none of them.
		/// </summary>
		private static bool IsTransportFailure(Exception ex)
		{
			return (ex is BinaryTcpException || ex is ObjectDisposedException || ex is SocketException)
				&& !ex.Data.Contains(TcpSocketProtocol.RemoteExceptionKey);
		}

		private COkTcpConnection GetConnection()
		{
			lock (m_ConnLock)
			{
				if (m_Conn != null) return m_Conn;
				COkTcpConnection conn;
				try
				{
					conn = m_Tcp.ConnectToServer(m_Address, m_Port, m_Sink);
				}
				catch (SocketException)
				{
					throw;
				}
				catch (Exception ex)
				{
					TcpLog.Write(String.Format("SCProvider_B: no connection to {0}:{1}. {2}", m_Address, m_Port, ex.Message));
					throw new SocketException((int)SocketError.ConnectionRefused);
				}
				try
				{
					if (m_LoginArgs != null)
					{
						object[] args = (object[])m_LoginArgs.Clone();
						object res = m_Tcp.ExecRemoteMethod("Login", args, conn);
						if (!(res is int) || (int)res != 0)
							throw new BinaryTcpException("Login was refused after reconnect");
						if (m_DirectEventing)
						{
							m_Tcp.ExecRemoteMethod("Callback_SetDirectEventing", new object[] { true }, conn);
							m_Tcp.ExecRemoteMethod_OneWay("Ping", new object[0], conn);
						}
					}
				}
				catch (Exception ex)
				{
					m_Tcp.StopConnection(conn);
					TcpLog.Write("SCProvider_B: login after reconnect failed. " + ex.Message);
					throw new SocketException((int)SocketError.ConnectionReset);
				}
				m_Conn = conn;
				return conn;
			}
		}

		/// <summary>
		/// A transport failure on conn: the connection is dropped and the failure is reported as
		/// a SocketException.
		/// </summary>
		private SocketException Lost(COkTcpConnection conn, Exception ex)
		{
			TcpLog.Write(String.Format("SCProvider_B: connection to {0}:{1} lost. {2}", m_Address, m_Port, ex.Message));
			lock (m_ConnLock)
			{
				if (m_Conn == conn) m_Conn = null;
			}
			try
			{
				m_Tcp.StopConnection(conn);
			}
			catch
			{
			}
			return new SocketException((int)SocketError.ConnectionReset);
		}

		private void OnConnectionClosed(TcpSocketProtocol sender, COkTcpConnection conn)
		{
			lock (m_ConnLock)
			{
				if (m_Conn == conn) m_Conn = null;
			}
		}

		/// <summary>The object the server calls back on this client's connection.</summary>
		private sealed class EventSink
		{
			private readonly SCProvider_B m_Owner;

			public EventSink(SCProvider_B owner)
			{
				m_Owner = owner;
			}

			public void OnServerEvent(object[] message)
			{
				CommonHandler h = m_Owner.ServerEvent;
				if (h != null) h(message);
			}
		}
		#endregion

		#region session
		public int Login(ELoginMode mode, string login, string password, string domain, string terminaladdress,
			ref CUser user, ref CWorkPlace workplace, ref LoginData data)
		{
			object[] args = new object[] { mode, login, password, domain, terminaladdress, user, workplace, data };
			object[] sent = (object[])args.Clone();
			int res = (int)Exec("Login", args);
			if (res == 0)
			{
				user = (CUser)args[5];
				workplace = (CWorkPlace)args[6];
				data = (LoginData)args[7];
				if (m_DirectEventing)
					Exec("Callback_SetDirectEventing", new object[] { true });
				m_LoginArgs = sent;
			}
			return res;
		}

		public void Logoff()
		{
			m_LoginArgs = null;
			Exec("Logoff", new object[0]);
		}

		public string AfterLoginMsg()
		{
			return (string)Exec("AfterLoginMsg", new object[0]);
		}
		#endregion

		#region server events
		public object Callback_GetMessage()
		{
			return Exec("Callback_GetMessage", new object[0]);
		}

		public void Callback_Exit()
		{
			Exec("Callback_Exit", new object[0]);
		}

		public void Callback_HandleEvent(EMessageFromServerToClient type)
		{
			Exec("Callback_HandleEvent", new object[] { type });
		}

		public void Callback_UnhandleEvent(EMessageFromServerToClient type)
		{
			Exec("Callback_UnhandleEvent", new object[] { type });
		}
		#endregion

		#region licence and system
		public LXmlFile License_GetInfoFull()
		{
			return (LXmlFile)Exec("License_GetInfoFull", new object[0]);
		}

		public bool System_CheckIsIxtanix()
		{
			return (bool)Exec("System_CheckIsIxtanix", new object[0]);
		}

		public int System_CheckLicenseAgreement()
		{
			return (int)Exec("System_CheckLicenseAgreement", new object[0]);
		}

		public string System_GetLicenseAgreementText()
		{
			return (string)Exec("System_GetLicenseAgreementText", new object[0]);
		}

		public void System_SetLicenseAgree()
		{
			Exec("System_SetLicenseAgree", new object[0]);
		}

		public bool System_LicKey_EditStart(ref string user)
		{
			object[] args = new object[] { user };
			bool res = (bool)Exec("System_LicKey_EditStart", args);
			user = (string)args[0];
			return res;
		}

		public void System_LicKey_EditStop()
		{
			Exec("System_LicKey_EditStop", new object[0]);
		}

		public int System_CheckLicFile()
		{
			return (int)Exec("System_CheckLicFile", new object[0]);
		}
		#endregion

		#region users and messaging
		public GuidStringItemCollection Info_GetAllUsersGS()
		{
			return (GuidStringItemCollection)Exec("Info_GetAllUsersGS", new object[0]);
		}

		public ArrayList Messaging_GetHistory(Guid iduser, DateTime from, DateTime to, string text)
		{
			return (ArrayList)Exec("Messaging_GetHistory", new object[] { iduser, from, to, text });
		}

		public string Messaging_GetUserName(Guid iduser)
		{
			return (string)Exec("Messaging_GetUserName", new object[] { iduser });
		}

		public CUserMessage Messaging_SendMessage(Guid iduser, string text)
		{
			return (CUserMessage)Exec("Messaging_SendMessage", new object[] { iduser, text });
		}

		public string User_GetReservedTaskName()
		{
			return (string)Exec("User_GetReservedTaskName", new object[0]);
		}
		#endregion

		#region server files
		public bool HDD_FileExists(string path)
		{
			return (bool)Exec("HDD_FileExists", new object[] { path });
		}

		public void HDD_GetDirectories(string path, ref ArrayList dirs, ref Hashtable attrs, bool withfiles, bool withattrs, string filter)
		{
			object[] args = new object[] { path, dirs, attrs, withfiles, withattrs, filter };
			Exec("HDD_GetDirectories", args);
			dirs = (ArrayList)args[1];
			attrs = (Hashtable)args[2];
		}

		public ArrayList HDD_GetFiles(string path, string filter)
		{
			return (ArrayList)Exec("HDD_GetFiles", new object[] { path, filter });
		}

		public void HDD_GetLogicalDrives(ref ArrayList drives, ref Hashtable isfolders)
		{
			object[] args = new object[] { drives, isfolders };
			Exec("HDD_GetLogicalDrives", args);
			drives = (ArrayList)args[0];
			isfolders = (Hashtable)args[1];
		}

		public string HDD_GetApplicationStartupPath()
		{
			return (string)Exec("HDD_GetApplicationStartupPath", new object[0]);
		}

		public string HDD_GetApplicationWorkDirectory()
		{
			return (string)Exec("HDD_GetApplicationWorkDirectory", new object[0]);
		}

		public string HDD_GetServerHostName()
		{
			return (string)Exec("HDD_GetServerHostName", new object[0]);
		}

		public bool Files_Delete(string path, bool isrelative)
		{
			return (bool)Exec("Files_Delete", new object[] { path, isrelative });
		}

		public CDirInfo Files_ShowDirectory(string path, bool isrelative, bool showfiles, bool showdirs, string searchpattern)
		{
			return (CDirInfo)Exec("Files_ShowDirectory", new object[] { path, isrelative, showfiles, showdirs, searchpattern });
		}

		public bool Files_DirectoryExists(string path, bool isrelative)
		{
			return (bool)Exec("Files_DirectoryExists", new object[] { path, isrelative });
		}

		public string Files_GetMD5(string path, bool isrelative)
		{
			return (string)Exec("Files_GetMD5", new object[] { path, isrelative });
		}

		/// <summary>
		/// Reads up to count bytes of a server file from offset into data; an empty array means
		/// the file is read to its end, null that it could not be read.
		/// </summary>
		public void DownloadFileFromLiveUpdateNoDT(string path, bool isrelative, int offset, int count, ref byte[] data)
		{
			object[] args = new object[] { path, isrelative, offset, count, data };
			Exec("DownloadFileFromLiveUpdateNoDT", args);
			data = (byte[])args[4];
		}

		public CFileData IncomingFiles_DownloadFileFromChain(Guid idchain, string filename, string md5)
		{
			return (CFileData)Exec("IncomingFiles_DownloadFileFromChain", new object[] { idchain, filename, md5 });
		}
		#endregion

		#region scripts and plugins
		public ArrayList GetServerIVRNames()
		{
			return (ArrayList)Exec("GetServerIVRNames", new object[0]);
		}

		public ArrayList GetServerTalkNames()
		{
			return (ArrayList)Exec("GetServerTalkNames", new object[0]);
		}

		public ArrayList GetServerSvcNames()
		{
			return (ArrayList)Exec("GetServerSvcNames", new object[0]);
		}

		public ArrayList Plugin_GetArchivesInfo()
		{
			return (ArrayList)Exec("Plugin_GetArchivesInfo", new object[0]);
		}

		public ArrayList Plugin_GetArchiveFiles(ArrayList archives)
		{
			return (ArrayList)Exec("Plugin_GetArchiveFiles", new object[] { archives });
		}
		#endregion

		#region logs
		public void Log_ObtainResult(Guid idrequest, string filename, DateTime lastwritetime, byte[] data, string error)
		{
			Exec("Log_ObtainResult", new object[] { idrequest, filename, lastwritetime, data, error });
		}
		#endregion

		#region video conference
		public bool FaceTime_Connect(Guid idconf, out string error, out IPEndPoint[] addresses, out Guid key)
		{
			object[] args = new object[] { idconf, null, null, Guid.Empty };
			bool res = (bool)Exec("FaceTime_Connect", args);
			error = (string)args[1];
			addresses = (IPEndPoint[])args[2];
			key = (Guid)args[3];
			return res;
		}

		public void FaceTime_SendMessage(Guid idconf, string message)
		{
			Exec("FaceTime_SendMessage", new object[] { idconf, message });
		}
		#endregion

		#region live update
		public string[] GetLiveUpdateFilesInfo()
		{
			return (string[])Exec("GetLiveUpdateFilesInfo", new object[0]);
		}

		public string[] CheckVersions(string[] versions)
		{
			return (string[])Exec("CheckVersions", new object[] { versions });
		}

		public int GetUpdaterVersion()
		{
			return (int)Exec("GetUpdaterVersion", new object[0]);
		}

		public long GetUpdateFileArchiveCab(string hostname, string[] paths, ref byte[] data, ref DateTime dt)
		{
			return GetArchive("GetUpdateFileArchiveCab", hostname, paths, ref data, ref dt);
		}

		public long GetUpdateFileArchiveFC(string hostname, string[] paths, ref byte[] data, ref DateTime dt)
		{
			return GetArchive("GetUpdateFileArchiveFC", hostname, paths, ref data, ref dt);
		}

		public long GetUpdateFileArchiveZip(string hostname, string[] paths, ref byte[] data, ref DateTime dt)
		{
			return GetArchive("GetUpdateFileArchiveZip", hostname, paths, ref data, ref dt);
		}

		public long GetUpdateFileArchivePartialCab(string hostname, string[] paths, int pckindex, int maxperpacket, ref string updstate, ref byte[] data, ref DateTime dt)
		{
			return GetArchivePart("GetUpdateFileArchivePartialCab", hostname, paths, pckindex, maxperpacket, ref updstate, ref data, ref dt);
		}

		public long GetUpdateFileArchivePartialFC(string hostname, string[] paths, int pckindex, int maxperpacket, ref string updstate, ref byte[] data, ref DateTime dt)
		{
			return GetArchivePart("GetUpdateFileArchivePartialFC", hostname, paths, pckindex, maxperpacket, ref updstate, ref data, ref dt);
		}

		public long GetUpdateFileArchivePartialZip(string hostname, string[] paths, int pckindex, int maxperpacket, ref string updstate, ref byte[] data, ref DateTime dt)
		{
			return GetArchivePart("GetUpdateFileArchivePartialZip", hostname, paths, pckindex, maxperpacket, ref updstate, ref data, ref dt);
		}

		public long GetUpdateFileArchivePartialZipNoDT(string hostname, string[] paths, int pckindex, int maxperpacket, ref string updstate, ref byte[] data)
		{
			object[] args = new object[] { hostname, paths, pckindex, maxperpacket, updstate, data };
			long res = (long)Exec("GetUpdateFileArchivePartialZipNoDT", args);
			updstate = (string)args[4];
			data = (byte[])args[5];
			return res;
		}

		private long GetArchive(string method, string hostname, string[] paths, ref byte[] data, ref DateTime dt)
		{
			object[] args = new object[] { hostname, paths, data, dt };
			long res = (long)Exec(method, args);
			data = (byte[])args[2];
			dt = (DateTime)args[3];
			return res;
		}

		private long GetArchivePart(string method, string hostname, string[] paths, int pckindex, int maxperpacket, ref string updstate, ref byte[] data, ref DateTime dt)
		{
			object[] args = new object[] { hostname, paths, pckindex, maxperpacket, updstate, data, dt };
			long res = (long)Exec(method, args);
			updstate = (string)args[4];
			data = (byte[])args[5];
			dt = (DateTime)args[6];
			return res;
		}
		#endregion
	}
}
