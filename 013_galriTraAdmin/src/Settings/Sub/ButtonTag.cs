namespace galriTra.Admin.Settings.Sub
{
	/// <summary>The buttons of the settings page's bar (their tags).</summary>
	public enum ButtonTag
	{
		Save = 1,
		Cancel = 2,
		Defaults = 3,
	}
}
