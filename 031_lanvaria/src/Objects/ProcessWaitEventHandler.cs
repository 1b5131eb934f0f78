namespace lanvaria.Objects
{
	/// <summary>
	/// The thread body that waits for a started process and collects its console output.
	/// </summary>
	public delegate void ProcessWaitEventHandler(CProcessWaitInfo info);
}
