namespace galriTra.CallCenter.Operators.Controls
{
	/// <summary>The tags of the Save and Cancel buttons of the operator's information page.</summary>
	public enum EButton
	{
		Save = 1,
		Cancel = 2
	}
}
