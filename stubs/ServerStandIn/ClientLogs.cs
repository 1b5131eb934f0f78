// Stand-in for the product's telephony server: collecting a log file from a logged-in client, as
// the administrator's log collection (013 LogObtainerCtrl, Log_GetPack) does for the client files
// it picked. The server raises LogObtain to the user's clients and waits for the answer they give
// with Log_ObtainResult (the client reads the file through ILogObtainer.Log_Obtain).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public partial class StandInServer
	{
		private class LogRequest
		{
			public readonly ManualResetEvent Answered = new ManualResetEvent(false);
			public CFileData File;
			public string Error;
		}

		private readonly Dictionary<Guid, LogRequest> m_LogRequests = new Dictionary<Guid, LogRequest>();

		/// <summary>
		/// Asks the user's clients for a log file (path relative to the client's work folder, or
		/// full; the day, and the time span wanted) and returns the first answer as a file. Throws
		/// IOException with the client's error, TimeoutException when no client answers in time.
		/// </summary>
		public CFileData ObtainClientLog(Guid iduser, string path, DateTime date, DateTime tstart, DateTime tstop, int timeoutms)
		{
			Guid id = Guid.NewGuid();
			LogRequest req = new LogRequest();
			Session[] sessions;
			lock (m_Lock)
			{
				m_LogRequests[id] = req;
				sessions = m_Sessions.FindAll(s => s.User.ID == iduser).ToArray();
			}
			try
			{
				foreach (Session s in sessions) s.Post(EMessageFromServerToClient.LogObtain, new object[] { id, path, date, tstart, tstop });
				if (!req.Answered.WaitOne(timeoutms)) throw new TimeoutException("No client of the user gave the log " + path);
				if (req.Error != null) throw new IOException(req.Error);
				return req.File;
			}
			finally
			{
				lock (m_Lock) m_LogRequests.Remove(id);
			}
		}

		/// <summary>
		/// The log tree's items of the logged-in clients, one a user: its day's file of the client's
		/// log (what the client's ClientStatic.Log writes, Log\Exception\exc_yyyy-MM-dd.log under its
		/// work folder), asked of the user's client when packed.
		/// </summary>
		public List<LogTreeItem> ClientLogItems(DateTime date)
		{
			List<LogTreeItem> items = new List<LogTreeItem>();
			foreach (Session s in SessionsNow())
			{
				if (items.Exists(i => (Guid)i.Tag == s.User.ID)) continue;
				string file = "exc_" + date.ToString("yyyy-MM-dd") + ".log";
				LogTreeItem client = new LogTreeItem() { Name = s.User.Login, Description = s.User.NonEmptyName, IsClient = true, Tag = s.User.ID, Path = s.User.Login, Date = date };
				client.Items.Add(new LogTreeItem() { Name = file, IsFile = true, IsClient = true, Tag = s.User.ID, LogDir = "Exception", Path = Path.Combine(Path.Combine("Log", "Exception"), file), Date = date });
				items.Add(client);
			}
			return items;
		}

		/// <summary>A client's log file of the tree, its lines of the day between the times asked, as the client answers; null when it has none or gives none.</summary>
		private string ClientLogPart(LogTreeItem item, DateTime tstart, DateTime tstop)
		{
			try
			{
				using (StreamReader r = new StreamReader(new MemoryStream(ObtainClientLog((Guid)item.Tag, item.Path, item.Date, tstart, tstop, 30000).Bytes))) return r.ReadToEnd();
			}
			catch (Exception ex) when (ex is IOException || ex is TimeoutException)
			{
				return null;
			}
		}

		public void LogObtained(Guid idrequest, CFileData file, string error)
		{
			LogRequest req;
			lock (m_Lock)
				if (!m_LogRequests.TryGetValue(idrequest, out req) || !m_LogRequests.Remove(idrequest)) return;
			req.File = file;
			req.Error = error;
			req.Answered.Set();
		}
	}

	public partial class ClientHandler
	{
		public void Log_ObtainResult(Guid idrequest, string filename, DateTime lastwritetime, byte[] data, string error)
		{
			RequireLogin();
			CFileData f = error != null ? null : new CFileData() { Name = filename, Location = filename, LastWrite = lastwritetime, Bytes = data, Size = data == null ? 0 : data.Length };
			Server.LogObtained(idrequest, f, error);
		}
	}
}
