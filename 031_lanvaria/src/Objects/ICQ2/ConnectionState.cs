namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// The life cycle of a FLAP or SNAC connection: connected, negotiating the login FLAP, active, dead.
	/// </summary>
	public enum ConnectionState
	{
		Connected,
		Negotiating,
		Active,
		Dead
	}
}
