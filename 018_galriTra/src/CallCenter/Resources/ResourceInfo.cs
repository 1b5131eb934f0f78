namespace galriTra.CallCenter.Resources
{
	/// <summary>The kinds of resources a ResourceSquareList shows (its ItemMode).</summary>
	public static class ResourceInfo
	{
		/// <summary>Operators (lines are 2).</summary>
		public const int MONITOR_CALLCENTER_ITEMSTYPE_USER = 1;
		/// <summary>An operator's state (Tag) from which he is in the call centre: 10 working, 19 and 20 in manual mode.</summary>
		public const int MONITOR_USER_INCC = 10;
	}
}
