using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// A node of the server's log tree for a day: a log folder (LogDir) or a log file (IsFile),
	/// of the server or of a client; what the admin picks of it is sent back to be packed.
	/// </summary>
	[Serializable]
	public class LogTreeItem
	{
		public string Name = "";
		public string Description = "";
		/// <summary>The path of the folder or file under the server's log folder.</summary>
		public string Path = "";
		public string LogDir = "";
		public DateTime Date;
		public bool IsFile;
		public bool IsClient;
		public object Tag;
		/// <summary>What the client shows the node as (not sent: cleared before a request).</summary>
		[NonSerialized]
		public object Tag2;
		public List<LogTreeItem> Items = new List<LogTreeItem>();
	}
}
