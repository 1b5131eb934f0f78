namespace lanvaria.HAL
{
	/// <summary>
	/// The sender names the HAL wrapper writes its CommonLog lines under.
	/// </summary>
	public static class LogCategory
	{
		public const string HAL = "HAL";
	}
}
