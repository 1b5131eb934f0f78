namespace lanvaria.Objects
{
	/// <summary>The format of the messages between the server and a CRM.</summary>
	public enum EWebSockFormat
	{
		Json = 0,
		XML = 1,
	}
}
