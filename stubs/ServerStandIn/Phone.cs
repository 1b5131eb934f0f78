// Stand-in for the product's telephony server: the calls of the client's phone panel (023): the
// files the other side of a call sends into its chain. The server receives them from telephony;
// this one keeps the chains' files in memory (none arrive here without telephony), so the client's
// deletions and aborted downloads are kept and given back.
using System;
using System.Collections.Generic;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public partial class StandInServer
	{
		/// <summary>The files of each call chain, by name.</summary>
		private readonly Dictionary<Guid, Dictionary<string, CIncomingStreamData>> m_ChainFiles = new Dictionary<Guid, Dictionary<string, CIncomingStreamData>>();

		/// <summary>Drops a file from the chain; with abort only one still coming in.</summary>
		public void RemoveChainFile(Guid idchain, string filename, bool abort)
		{
			lock (m_Lock)
			{
				Dictionary<string, CIncomingStreamData> files;
				CIncomingStreamData f;
				if (!m_ChainFiles.TryGetValue(idchain, out files) || !files.TryGetValue(filename, out f)) return;
				if (!abort || !f.isfinished) files.Remove(filename);
			}
		}
	}

	public partial class ClientHandler
	{
		public void IncomingFiles_Delete(Guid idchain, string filename)
		{
			RequireLogin();
			Server.RemoveChainFile(idchain, filename, false);
		}

		public void IncomingFiles_AbortDownload(Guid idchain, string filename)
		{
			RequireLogin();
			Server.RemoveChainFile(idchain, filename, true);
		}
	}
}
