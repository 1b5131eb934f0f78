namespace galriTra.CallCenter.Lists
{
	/// <summary>The formats the list data is exported to.</summary>
	public enum EExportType
	{
		Csv,
		Html,
		Text
	}
}
