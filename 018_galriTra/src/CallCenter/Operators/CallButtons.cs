namespace galriTra.CallCenter.Operators
{
	/// <summary>The tags of the Save and Cancel buttons of an operator's pages.</summary>
	public enum CallButtons
	{
		Save = 1,
		Cancel = 2
	}
}
