namespace lanvaria.Tcp
{
	/// <summary>
	/// How the web server listens: not set up yet, or HTTPS with secure WebSockets.
	/// </summary>
	public enum EWebServerMode
	{
		None = 0,
		HttpsWss = 1,

		// The names the system settings (013) give them; Default is the plain web server.
		none = None,
		Default = 2,
		TLS = HttpsWss,
		https = HttpsWss
	}
}
