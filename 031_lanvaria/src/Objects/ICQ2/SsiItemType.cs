namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// The type of a server-stored (SSI) contact list item.
	/// </summary>
	public enum SsiItemType : ushort
	{
		Buddy = 0x0000,
		BuddyGroup = 0x0001
	}
}
