namespace lanvaria.Objects
{
	/// <summary>How the server took the start of a phone's test ring from the office network map.</summary>
	public enum ETestModeResult
	{
		None = 0,
		LineNotFound = 1,
		LineBusy = 2,
		NotSupported = 3,
	}

	/// <summary>The answer of the server to a change of a server's lines (Admin_Lines_Update).</summary>
	public enum EReturnCode
	{
		Ok = 0,
		serverNotFound = 1,
	}
}
