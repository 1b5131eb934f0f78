using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// A file the other side of a call sends into the call chain, as the server receives it: its
	/// name, how much of it has come, whether it is complete; the client marks it downloaded.
	/// </summary>
	[Serializable]
	public class CIncomingStreamData
	{
		public Guid idchain;
		public string filename = "";
		public long filesize;
		public long loadedsize;
		public bool isfinished;
		public bool downloadedtoclient;
	}
}
