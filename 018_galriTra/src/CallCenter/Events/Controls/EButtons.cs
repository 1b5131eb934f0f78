namespace galriTra.CallCenter.Events.Controls
{
	/// <summary>The tags of the SQL page's buttons (PropsData).</summary>
	public enum EButtons
	{
		Accept,
		Cancel
	}
}
