namespace galriTra.CallCenter.Tasks
{
	/// <summary>The tags of the Save and Cancel buttons of a task's pages.</summary>
	public enum ButtonTag
	{
		Save = 1,
		Cancel = 2
	}
}
