using System;
using System.Collections;

namespace lanvaria.Tcp
{
	public partial class TcpConnection
	{
		/// <summary>
		/// The "Name: value" lines of a header block (HTTP, SIP) by name; with lowercase the names
		/// are kept in lower case. A name given twice keeps its first value.
		/// </summary>
		public static Hashtable GetHeadersHash(string header, bool lowercase)
		{
			Hashtable hash = new Hashtable();
			foreach (string line in header.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				int x = line.IndexOf(':');
				if (x <= 0) continue;
				string name = line.Substring(0, x).Trim();
				if (lowercase) name = name.ToLower();
				if (!hash.ContainsKey(name)) hash[name] = line.Substring(x + 1).Trim();
			}
			return hash;
		}
	}
}
