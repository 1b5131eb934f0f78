namespace lanvaria.Tcp
{
	/// <summary>
	/// How the web server listens: not set up yet, or HTTPS with secure WebSockets.
	/// </summary>
	public enum EWebServerMode
	{
		None = 0,
		HttpsWss = 1,
	}
}
