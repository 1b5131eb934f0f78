namespace galriTra.Office.Monitoring.Sub
{
	/// <summary>The buttons of the monitoring's hardware page (their tags).</summary>
	public enum enumButtons
	{
		Refresh = 1,
	}
}
