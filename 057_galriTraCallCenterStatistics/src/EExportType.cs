namespace galriTra.CallCenter.Statistics
{
	/// <summary>The formats the call journal is exported to.</summary>
	public enum EExportType
	{
		Excel,
		HTML,
		Text
	}
}
