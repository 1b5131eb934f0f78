namespace lanvaria.Objects
{
	public partial class CAbonentInfo
	{
		/// <summary>Whether the abonent is on an external line.</summary>
		public bool isextline;
		/// <summary>Tick count at which the talk with the abonent began (the call's mark).</summary>
		public uint talkstarttick;
	}
}
