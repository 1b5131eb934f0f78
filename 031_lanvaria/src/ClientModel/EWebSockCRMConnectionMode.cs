namespace lanvaria.Objects
{
	/// <summary>
	/// How the server links to a CRM over the web: not at all; it connects out over HTTP(S) or
	/// WebSocket (WS/WSS); or the CRM connects in over WS/WSS.
	/// </summary>
	public enum EWebSockCRMConnectionMode
	{
		eNone = 0,
		eOutHttp = 1,
		eOutHttps = 2,
		eOutWS = 3,
		eOutWSS = 4,
		eInWS = 5,
		eInWSS = 6,
	}
}
