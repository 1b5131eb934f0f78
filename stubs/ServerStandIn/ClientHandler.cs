// Stand-in for the product's telephony server: the handler of one client connection. Its public
// methods carry the names the client calls through SCProvider_B.
using System;
using System.Collections;
using System.IO;
using System.Net;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Tcp;
using lanvaria.Tcp.Binary;

namespace lanvaria.ServerStandIn
{
	public partial class ClientHandler : ITcpConnectionHandler
	{
		private Session m_Session;
		private bool m_WantDirect;

		public ClientHandler(StandInServer server)
		{
			Server = server;
		}

		public StandInServer Server { get; private set; }
		public COkTcpConnection Connection { get; private set; }

		public void RegisterConnection(CBinaryTcpConnection conn)
		{
			Connection = conn as COkTcpConnection;
		}

		/// <summary>Most calls are for a logged-in client only; others fail with "Not logged in".</summary>
		private void RequireLogin()
		{
			if (m_Session == null) throw new InvalidOperationException("Not logged in");
		}

		private Session Current
		{
			get
			{
				if (m_Session == null) throw new InvalidOperationException("Not logged in");
				return m_Session;
			}
		}

		#region session
		/// <summary>0 accepted; 1 unknown login, wrong password or no such Windows account; 2 empty login.</summary>
		public int Login(ELoginMode mode, string login, string password, string domain, string terminaladdress,
			ref CUser user, ref CWorkPlace workplace, ref LoginData data)
		{
			if (String.IsNullOrEmpty(login)) return 2;
			StandInServer.UserRecord r = Server.FindUser(login);
			// No Windows domain stands behind this server, so only its own accounts sign in.
			if (mode != ELoginMode.Lanvaria || r == null || r.Password != (password ?? "")) return 1;
			m_Session = Server.OpenSession(r, terminaladdress ?? "", this);
			user = r.User;
			workplace = Server.WorkPlaceOf(r);
			data = new LoginData() { HasSipServer = true, SipUser = r.Number };
			return 0;
		}

		public void Logoff()
		{
			Session s = Current;
			m_Session = null;
			Server.CloseSession(s);
		}

		public string AfterLoginMsg()
		{
			RequireLogin();
			return "";
		}

		/// <summary>
		/// From a client that asked for direct eventing: its events are pushed from now on,
		/// starting with what is queued.
		/// </summary>
		public void Ping()
		{
			if (m_Session == null || !m_WantDirect) return;
			m_Session.DirectEventing = true;
			m_Session.Flush();
		}
		#endregion

		#region server events
		public object Callback_GetMessage()
		{
			return Current.Take(Server.PollWaitMs);
		}

		public void Callback_Exit()
		{
			Current.Exit();
		}

		public void Callback_HandleEvent(EMessageFromServerToClient type)
		{
			Current.Handle(type, true);
		}

		public void Callback_UnhandleEvent(EMessageFromServerToClient type)
		{
			Current.Handle(type, false);
		}

		/// <summary>The client takes its events pushed; they flow once it sends Ping.</summary>
		public void Callback_SetDirectEventing(bool direct)
		{
			m_WantDirect = direct;
			if (!direct) Current.DirectEventing = false;
		}
		#endregion

		#region licence and system
		/// <summary>This server holds no licence.</summary>
		public LXmlFile License_GetInfoFull()
		{
			RequireLogin();
			return null;
		}

		public bool System_CheckIsIxtanix()
		{
			return false;
		}

		/// <summary>1 once a user has accepted the licence agreement on this server.</summary>
		public int System_CheckLicenseAgreement()
		{
			RequireLogin();
			return Server.LicenseAgreed ? 1 : 0;
		}

		/// <summary>The stand-in ships no licence agreement text.</summary>
		public string System_GetLicenseAgreementText()
		{
			RequireLogin();
			return "";
		}

		public void System_SetLicenseAgree()
		{
			RequireLogin();
			Server.LicenseAgreed = true;
		}

		/// <summary>One session at a time may edit the licence; the others learn who does.</summary>
		public bool System_LicKey_EditStart(ref string user)
		{
			Session holder = Server.TakeLicenseEdit(Current);
			if (holder == m_Session) return true;
			user = holder.User.NonEmptyName;
			return false;
		}

		public void System_LicKey_EditStop()
		{
			Server.ReleaseLicenseEdit(Current);
		}

		/// <summary>This server holds no licence file, so the client is told it needs activation.</summary>
		public int System_CheckLicFile()
		{
			RequireLogin();
			return 1;
		}
		#endregion

		#region users and messaging
		public GuidStringItemCollection Info_GetAllUsersGS()
		{
			RequireLogin();
			return Server.GetUsers();
		}

		public ArrayList Messaging_GetHistory(Guid iduser, DateTime from, DateTime to, string text)
		{
			return Server.MessageHistory(Current.User.ID, iduser, from, to, text);
		}

		public string Messaging_GetUserName(Guid iduser)
		{
			StandInServer.UserRecord r = Server.FindUser(iduser);
			return r == null ? "" : r.User.NonEmptyName;
		}

		public CUserMessage Messaging_SendMessage(Guid iduser, string text)
		{
			return Server.SendUserMessage(Current.User.ID, iduser, text);
		}

		public string User_GetReservedTaskName()
		{
			return "";
		}
		#endregion

		#region server files (the stand-in's own disk)
		public bool HDD_FileExists(string path)
		{
			return File.Exists(path);
		}

		public void HDD_GetDirectories(string path, ref ArrayList dirs, ref Hashtable attrs, bool withfiles, bool withattrs, string filter)
		{
			dirs = new ArrayList();
			attrs = new Hashtable();
			foreach (string d in Directory.GetDirectories(path))
			{
				dirs.Add(d);
				attrs[d] = File.GetAttributes(d);
			}
		}

		public ArrayList HDD_GetFiles(string path, string filter)
		{
			return new ArrayList(Directory.GetFiles(path, String.IsNullOrEmpty(filter) ? "*" : filter));
		}

		public void HDD_GetLogicalDrives(ref ArrayList drives, ref Hashtable isfolders)
		{
			drives = new ArrayList(Directory.GetLogicalDrives());
			isfolders = new Hashtable();
			foreach (string d in drives) isfolders[d] = true;
		}

		public string HDD_GetApplicationStartupPath()
		{
			return LanvariaApp.StartupDirectory;
		}

		public string HDD_GetApplicationWorkDirectory()
		{
			return Server.WorkDirectory;
		}

		public string HDD_GetServerHostName()
		{
			return Dns.GetHostName();
		}

		private string FilesPath(string path, bool isrelative)
		{
			return isrelative ? Path.Combine(Server.WorkDirectory, path.Replace('\\', Path.DirectorySeparatorChar)) : path;
		}

		public bool Files_Delete(string path, bool isrelative)
		{
			string p = FilesPath(path, isrelative);
			if (!File.Exists(p)) return false;
			File.Delete(p);
			return true;
		}

		public bool Files_DirectoryExists(string path, bool isrelative)
		{
			return Directory.Exists(FilesPath(path, isrelative));
		}

		public CDirInfo Files_ShowDirectory(string path, bool isrelative, bool showfiles, bool showdirs, string searchpattern)
		{
			string p = FilesPath(path, isrelative);
			string pattern = String.IsNullOrEmpty(searchpattern) ? "*" : searchpattern;
			CDirInfo di = new CDirInfo();
			di.Name = path;
			di.AbsolutePath = p;
			di.SearchPattern = searchpattern;
			di.DirectoryExists = Directory.Exists(p);
			di.ShowFiles = showfiles;
			di.ShowDirectories = showdirs;
			if (di.DirectoryExists)
			{
				if (showfiles) di.Files = Array.ConvertAll(Directory.GetFiles(p, pattern), f => Path.GetFileName(f));
				if (showdirs) di.Directories = Array.ConvertAll(Directory.GetDirectories(p), d => Path.GetFileName(d));
			}
			return di;
		}

		public string Files_GetMD5(string path, bool isrelative)
		{
			return FileOperator.GetFileMD5(FilesPath(path, isrelative));
		}

		public void DownloadFileFromLiveUpdateNoDT(string path, bool isrelative, int offset, int count, ref byte[] data)
		{
			string p = FilesPath(path, isrelative);
			data = null;
			if (!File.Exists(p)) return;
			using (FileStream fs = File.OpenRead(p))
			{
				long left = Math.Max(0, fs.Length - offset);
				byte[] buf = new byte[Math.Min(left, count)];
				fs.Seek(offset, SeekOrigin.Begin);
				int read = 0;
				while (read < buf.Length) read += fs.Read(buf, read, buf.Length - read);
				data = buf;
			}
		}

		/// <summary>A file the other side sent into the call (Phone.cs).</summary>
		public CFileData IncomingFiles_DownloadFileFromChain(Guid idchain, string filename, string md5)
		{
			RequireLogin();
			return Server.ChainFile(idchain, filename, md5);
		}
		#endregion

		#region scripts (the kept ones: Scripts.cs; plugins: Plugins.cs)
		public ArrayList GetServerIVRNames()
		{
			return ScriptNames(Service.ScriptLogicSpace.EScriptType.IVR);
		}

		public ArrayList GetServerTalkNames()
		{
			return new ArrayList();
		}

		public ArrayList GetServerSvcNames()
		{
			return ScriptNames(Service.ScriptLogicSpace.EScriptType.SVC);
		}
		#endregion

		#region video conference (the service and the relay: Phone.cs)
		/// <summary>The video servers the client may take for the conference: the configured service, if any.</summary>
		public bool FaceTime_Connect(Guid idconf, out string error, out IPEndPoint[] addresses, out Guid key)
		{
			RequireLogin();
			IPEndPoint server = Server.VideoConfServer;
			error = server == null ? "No video conference server" : "";
			addresses = server == null ? new IPEndPoint[0] : new[] { server };
			key = idconf;
			return server != null;
		}

		public void FaceTime_SendMessage(Guid idconf, string message)
		{
			RequireLogin();
			Server.SendToVideoConf(idconf, message);
		}
		#endregion
	}
}
