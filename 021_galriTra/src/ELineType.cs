namespace lanvaria.Objects.Enums
{
	/// <summary>
	/// The kind of phone line of this client's workplace (ClientStatic.LocalLineType), taken from
	/// the workplace items at login.
	/// </summary>
	public enum ELineType
	{
		None = 0,
		TAPI,
		Hardphone,
		SIPPhone,
		TAPI_MultiLine,
	}
}
