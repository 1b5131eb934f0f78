namespace lanvaria.Objects
{
	/// <summary>How the call centre's statistics cube takes its records: not at all, queued, or at once (Auto the server's choice, at once).</summary>
	public enum ECubeQueueUsage
	{
		None = 0,
		Async = 1,
		Direct = 2,
		Auto = Direct,
	}
}
