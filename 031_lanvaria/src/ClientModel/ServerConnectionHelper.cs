namespace lanvaria.SrvLib
{
	/// <summary>What a client needs to reach the server's own web pages.</summary>
	public static class ServerConnectionHelper
	{
		/// <summary>The user of the server's web interface (its password the server hands out per request).</summary>
		public const string WebInterfaceUserName = "Lanvaria";
	}
}
