using System;
using System.Net;

namespace lanvaria.Objects
{
	public static partial class Utils
	{
		/// <summary>The IPv4 address of the host (a name or an address) as text, or def when it does not resolve.</summary>
		public static string GetHostAddress(string host, string def)
		{
			try
			{
				IPAddress ip;
				if (IPAddress.TryParse(host, out ip)) return ip.ToString();
				IPAddress a = GetHostAddress(Dns.GetHostEntry(host));
				return a == null ? def : a.ToString();
			}
			catch (Exception)
			{
				return def;
			}
		}
	}
}
