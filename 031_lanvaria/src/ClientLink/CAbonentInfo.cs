using System;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>
	/// The other side of a call as the phone panels show it.
	/// </summary>
	[Serializable]
	public partial class CAbonentInfo
	{
		public Guid idchain;
		public string callerid = "";
		public string callername = "";
		public bool isconference;
		public bool istask;
		/// <summary>Talk time limit of a task call in seconds; 0 is none.</summary>
		public int tasktalklimitsec;
		/// <summary>Tick count at which the talk began.</summary>
		public uint activestarttick;
		/// <summary>Tick count after which a task call is over its limit.</summary>
		public uint maxoverclockedtick;
		/// <summary>Files of the call: each an object[] {string filename, CIncomingStreamData or null}.</summary>
		public ArrayList incomingfiles;
	}

	/// <summary>
	/// An incoming call while it rings: the caller and what the server knows about it.
	/// </summary>
	[Serializable]
	public class CRingCallerInfo : CAbonentInfo
	{
		public string callerinfo = "";
	}
}
